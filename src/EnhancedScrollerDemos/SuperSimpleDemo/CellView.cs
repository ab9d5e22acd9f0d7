using UnityEngine;
using EnhancedUI.EnhancedScroller;

namespace EnhancedScrollerDemos.SuperSimpleDemo
{
    /// <summary>
    /// This cell contains up to two avatar shop items.
    /// </summary>
    public class CellView : EnhancedScrollerCellView
    {
        /// <summary>
        /// This is an array of the cell views that can be enabled or disabled within this view.
        /// </summary>
        public AvatarShopItem[] AvatarShopItems;

        /// <summary>
        /// This function sets up the cell to view up to two items for the index provided in data
        /// </summary>
        /// <param name="data">Data object that contains the index of the two items that this cell should view</param>
        public void SetData(Data data)
        {
            // Hide every slot first: a recycled cell may still show items from the row it held
            // before, and a one-item row must leave the second slot off.
            for (var i = 0; i < AvatarShopItems.Length; i++)
            {
                AvatarShopItems[i].gameObject.SetActive(false);
            }
            // data.id has one or two entries. It must not be longer than AvatarShopItems, or the
            // index overruns the array.
            for (var i = 0; i < data.id.Length; i++)
            {
                // turn on the cells that show the contents of a cell
                AvatarShopItems[i].gameObject.SetActive(true);

                // send the item the row data and its index within the row
                AvatarShopItems[i].SetData(data,i);
            }

            
        }
    }
}
