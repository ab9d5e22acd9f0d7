using UnityEngine;

namespace EnhancedUI.EnhancedScroller {
    /// <summary>
    /// Base class for an individual cell GameObject in a scroller
    /// </summary>
    public class EnhancedScrollerCellView : MonoBehaviour {
        /// <summary>
        /// Identifier of the cell type
        /// </summary>
        public string cellIdentifier;

        /// <summary>
        /// The index of the cell within the scroller
        /// </summary>
        [System.NonSerialized]
        public int cellIndex;

        /// <summary>
        /// Position in the underlying data list, kept apart from cellIndex because a recycled view
        /// is rebound to new data. Not serialized, so it is reset on load and must be set again by
        /// the scroller.
        /// </summary>
        [System.NonSerialized]
        public int dataIndex;

        /// <summary>
        /// Whether the cell is active
        /// </summary>
        [System.NonSerialized]
        public bool active;

        /// <summary>
        /// This method is called by the scroller when the cell view should be refreshed.
        /// This is normally due to the cell view being recycled and needing to be set to a new data index.
        /// </summary>
        public virtual void RefreshCellView () {
        }
    }
}
