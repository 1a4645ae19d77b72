/*
 * Stores persistent state as one binary file under Application.persistentDataPath, named by the
 * serialized fileName. A save runs OnBeforeDataSaved, then the Save calls, then OnAfterDataSaved;
 * a load runs OnBeforeDataLoaded, then the Load calls, then OnAfterDataLoaded. The file holds no
 * field markers, so the Load calls must ask for the same types in the same order the values were
 * written.
 */
using UnityEngine;
using System.IO;

namespace DynamicLoadingKit {
    [AddComponentMenu("Dynamic Loading Kit/Secondary Components/Binary Serializer Persistent State Manager")]
    public class BinarySerializerPersistentStateManager : MonoBehaviour, IPersistentStateManager {

        [SerializeField]
        private string fileName;

        private FileStream openFileStream;
        private BinaryReader openBinaryReader;
        private BinaryWriter openBinaryWriter;

        private void OpenFileStream(FileMode fileMode, FileAccess accessType) {
            string absolutePath = Application.persistentDataPath + "/" + fileName;
            openFileStream = File.Open(absolutePath, fileMode, accessType);
        }

        public void OnBeforeDataSaved() {
            OpenFileStream(FileMode.OpenOrCreate, FileAccess.Write);
            openBinaryWriter = new BinaryWriter(openFileStream);
            openFileStream.Position = 0;
            // Truncating after OpenOrCreate drops the old bytes, so a save shorter than the
            // previous file leaves no stale tail to be read back.
            openFileStream.SetLength(0);
        }

        public void SaveInt(int value) {
            openBinaryWriter.Write(value);
        }

        public void SaveBool(bool value) {
            openBinaryWriter.Write(value);
        }

        public void SaveFloat(float value) {
            openBinaryWriter.Write(value);
        }

        public void SaveString(string value) {
            // BinaryWriter writes the string with a length prefix, which ReadString in LoadString
            // depends on to know where the string ends.
            openBinaryWriter.Write(value);
        }

        public void OnAfterDataSaved() {
            openBinaryWriter.Close();
            openFileStream.Close();
        }

        public void OnBeforeDataLoaded() {
            // FileMode.Open throws if the file does not exist, so a load attempted before any save
            // fails here.
            OpenFileStream(FileMode.Open, FileAccess.Read);
            openBinaryReader = new BinaryReader(openFileStream);
            openFileStream.Position = 0;
        }

        public int LoadInt() {
            return openBinaryReader.ReadInt32();
        }

        public bool LoadBool() {
            return openBinaryReader.ReadBoolean();
        }

        public float LoadFloat() {
            return openBinaryReader.ReadSingle();
        }

        public string LoadString() {
            return openBinaryReader.ReadString();
        }

        public void OnAfterDataLoaded() {
            openBinaryReader.Close();
            openFileStream.Close();
        }
    }
}
