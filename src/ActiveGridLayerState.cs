/*
 * Holds one grid layer's flags and the first cell of its inner area, and moves them to and from an
 * IPersistentStateManager or a split string record. SaveState, LoadState and LoadStateDummy share
 * one layout: row, column and layer as ints, each stored plus one, followed by cellObjectsEnabled
 * and monitorInnerAreaBoundaries as bools. Changing that order on one side misreads every later
 * value. Fields marked SerializeField and the three public ints are kept by Unity serialization,
 * while the other internal fields exist only at runtime.
 */
using UnityEngine;
using System;
using System.Globalization;

namespace DynamicLoadingKit {
    [Serializable]
    internal class ActiveGridLayerState {

        [SerializeField] internal bool fireCellPlayerIsInChangedEventForLayer = true;
        [SerializeField] internal bool fireActiveGridMovedEventForLayer = true;
        [SerializeField] internal bool cellObjectsEnabled = true;
        [SerializeField] internal bool monitorInnerAreaBoundaries = true;
        [SerializeField] internal int repositoryIDOfLoadingPattern;
        [SerializeField] internal int repositoryIndexOfLoadingPattern = -1;

        public int firstRowInInnerArea;
        public int firstColumnInInnerArea;
        public int firstLayerInInnerArea;

        /// <summary>
        /// Builds a new Cell from the three ints on each read and splits a Cell back into them on
        /// write, so the ints remain the only stored copy.
        /// </summary>
        internal Cell FirstCellInInnerArea {
            get { return new Cell(firstRowInInnerArea, firstColumnInInnerArea, firstLayerInInnerArea); }
            set {
                firstRowInInnerArea = value.row;
                firstColumnInInnerArea = value.column;
                firstLayerInInnerArea = value.layer;
            }
        }


        internal LoadingPattern loadingPattern;
        internal bool ignoreLoadingPatternFromPersistentData;
        internal bool cellObjectsLoaded;

        internal ActiveGridLayerState() { }

        /// <summary>
        /// Copies only the four flags; the inner-area cell, the loading-pattern values,
        /// loadingPattern and the load flags keep their defaults in the new instance.
        /// </summary>
        internal ActiveGridLayerState(ActiveGridLayerState copyFrom) {
            cellObjectsEnabled = copyFrom.cellObjectsEnabled;
            monitorInnerAreaBoundaries = copyFrom.monitorInnerAreaBoundaries;
            fireActiveGridMovedEventForLayer = copyFrom.fireActiveGridMovedEventForLayer;
            fireCellPlayerIsInChangedEventForLayer = copyFrom.fireCellPlayerIsInChangedEventForLayer;
        }

        internal void SaveState(IPersistentStateManager persistentStateManager) {
            SaveFirstCellInInnerAreaOfActiveGrid(persistentStateManager, firstRowInInnerArea, firstColumnInInnerArea, firstLayerInInnerArea);
            SaveBooleanStateData(persistentStateManager);
        }

        private void SaveFirstCellInInnerAreaOfActiveGrid(IPersistentStateManager persistentStateManager, int row, int column, int layer) {
            // Row 0 is written as 1; LoadState and SetStateFromStringData subtract one to get 0
            // back, so the offset must stay the same on both sides.
            persistentStateManager.SaveInt(row + 1);
            persistentStateManager.SaveInt(column + 1);
            persistentStateManager.SaveInt(layer + 1);
        }

        private void SaveBooleanStateData(IPersistentStateManager persistentStateManager) {
            persistentStateManager.SaveBool(cellObjectsEnabled);
            persistentStateManager.SaveBool(monitorInnerAreaBoundaries);
        }


        internal void SetStateFromStringData(string[] individualData) {
            // Fields 4 to 6 hold the one-based coordinates and fields 11 and 12 the two flags.
            // Invariant-culture parsing keeps the digits independent of the device locale, and a
            // short or malformed record throws from the index or Parse.
            firstRowInInnerArea = Int32.Parse(individualData[4], CultureInfo.InvariantCulture.NumberFormat) - 1;
            firstColumnInInnerArea = Int32.Parse(individualData[5], CultureInfo.InvariantCulture.NumberFormat) - 1;
            firstLayerInInnerArea = Int32.Parse(individualData[6], CultureInfo.InvariantCulture.NumberFormat) - 1;
            cellObjectsEnabled = Boolean.Parse(individualData[11]);
            monitorInnerAreaBoundaries = Boolean.Parse(individualData[12]);
        }

        internal void LoadState(IPersistentStateManager persistentStateManager) {
            firstRowInInnerArea = persistentStateManager.LoadInt() - 1;
            firstColumnInInnerArea = persistentStateManager.LoadInt() - 1;
            firstLayerInInnerArea = persistentStateManager.LoadInt() - 1;
            cellObjectsEnabled = persistentStateManager.LoadBool();
            monitorInnerAreaBoundaries = persistentStateManager.LoadBool();
        }

        /// <summary>
        /// Reads the same five values LoadState would and discards them, moving the manager's read
        /// position past this layer's block.
        /// </summary>
        internal static void LoadStateDummy(IPersistentStateManager persistentStateManager, int persistentDataVersion) {
            persistentStateManager.LoadInt();
            persistentStateManager.LoadInt();
            persistentStateManager.LoadInt();
            persistentStateManager.LoadBool();
            persistentStateManager.LoadBool();
        }
    }
}
