/*
 * Checks two persistence components: string data kept through PlayerPrefs, which must survive an
 * engine reset, and a binary file of ActiveGridLayerState values. The constructor points
 * EngineHost's persistent data path at a new GUID-named temp folder, and Dispose restores the
 * previous path and deletes the folder. Because xUnit makes a fresh instance for each test, every
 * test starts with an empty store. Save brackets the SaveState calls between OnBeforeDataSaved and
 * OnAfterDataSaved, the same way the load half is bracketed.
 */
using System;
using System.IO;
using System.Linq;
using DynamicLoadingKit;
using UnityEngine;
using Xunit;

namespace GridStreaming.Tests
{
    /// <summary>Each test saves under a fresh temp folder, given back afterwards.</summary>
    public class PersistenceTests : EngineTest, IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so this captures the path before it
        /// is replaced.
        /// </summary>
        readonly string previousPath = EngineHost.PersistentDataPath;
        readonly string folder = Path.Combine(Path.GetTempPath(), "GridStreamingTests", Guid.NewGuid().ToString("N"));

        public PersistenceTests() { EngineHost.PersistentDataPath = folder; }

        public void Dispose()
        {
            EngineHost.PersistentDataPath = previousPath;
            // The folder may not exist if a test saved nothing.
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }

        static PlayerPrefsPersistentDataController Prefs() { return new GameObject("Data").AddComponent<PlayerPrefsPersistentDataController>(); }

        [Fact]
        public void PlayerPrefsDataIsSavedToDiskReadAndDeleted()
        {
            Prefs().SaveData("slot", "row 4");
            // A fresh component after the reset means the value must come from disk, not from
            // memory.
            EngineHost.Reset(); // a new run reads what the last one saved
            Assert.True(Prefs().TryGetData("slot", out string read));
            Assert.Equal("row 4", read);

            Assert.True(Prefs().TryDeleteData("slot"));
            EngineHost.Reset();
            // After deletion a read fails and gives null, and a second delete reports false.
            Assert.False(Prefs().TryGetData("slot", out read));
            Assert.Null(read);
            Assert.False(Prefs().TryDeleteData("slot"));
        }

        static ActiveGridLayerState State(int row, int column, bool objectsEnabled, bool monitor)
        {
            return new ActiveGridLayerState { FirstCellInInnerArea = new Cell(row, column, 0), cellObjectsEnabled = objectsEnabled, monitorInnerAreaBoundaries = monitor };
        }

        static void Save(IPersistentStateManager manager, params ActiveGridLayerState[] states)
        {
            manager.OnBeforeDataSaved();
            foreach (ActiveGridLayerState state in states) state.SaveState(manager);
            manager.OnAfterDataSaved();
        }

        [Fact]
        public void LayerStatesRoundTripThroughTheBinaryStateFile()
        {
            BinarySerializerPersistentStateManager manager = new GameObject("State").AddComponent<BinarySerializerPersistentStateManager>();
            TestScene.Set(manager, "fileName", "grid.state");
            // A negative column is included so the round trip covers signed values.
            ActiveGridLayerState[] saved = { State(4, -2, false, true), State(0, 9, true, false) };
            Save(manager, saved);

            ActiveGridLayerState[] loaded = { new ActiveGridLayerState(), new ActiveGridLayerState() };
            manager.OnBeforeDataLoaded();
            // States are loaded in the order they were saved, so values are expected back in that
            // order.
            foreach (ActiveGridLayerState state in loaded) state.LoadState(manager);
            manager.OnAfterDataLoaded();
            Func<ActiveGridLayerState, object> values = s => (s.FirstCellInInnerArea, s.cellObjectsEnabled, s.monitorInnerAreaBoundaries);
            Assert.Equal(saved.Select(values), loaded.Select(values));

            // A shorter save replaces the file rather than leaving the old tail behind.
            FileInfo file = new FileInfo(Path.Combine(Application.persistentDataPath, "grid.state"));
            long twoStates = file.Length;
            Save(manager, saved[0]);
            file.Refresh();
            // Expecting exactly half assumes each state takes the same number of bytes and the
            // file holds nothing else.
            Assert.Equal(twoStates / 2, file.Length);
        }
    }
}
