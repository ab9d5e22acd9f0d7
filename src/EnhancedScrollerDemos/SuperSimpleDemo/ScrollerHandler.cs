using System.Collections.Generic;
using System.Linq;
using EnhancedUI;
using EnhancedUI.EnhancedScroller;
using Norvenex.Entity;
using static Norvenex.Entity.Catalog;
using UnityEngine;
using UnityEngine.UI;

namespace EnhancedScrollerDemos.SuperSimpleDemo
{
    /// <summary>
    /// This example shows the ability to have multiple columns within each row
    /// </summary>
    public class ScrollerHandler : MonoBehaviour, IEnhancedScrollerDelegate
    {
        #region public members

        public EnhancedScroller scroller;
        public ScrollRect scrollRect;
        public EnhancedScrollerCellView cellViewPrefab;
        /// <summary>
        /// Parent of the live cell views; SetLastState walks its children.
        /// </summary>
        public Transform container;
        #endregion

        #region private members

        // cached list of data
        private List<BuyableItemR> avatarsCatalog = new List<BuyableItemR>();
        // cached list of avatars
        private List<AvatarShopItem> avatarShopItems = new List<AvatarShopItem>();
        // values for small data
        private SmallList<AvatarData> _avatarData = new SmallList<AvatarData>();
        // actual data
        private SmallList<Data> _data = new SmallList<Data>();
        /// <summary>
        /// Holds the itemId of the avatar found selected in GetAvatars, not its pid.
        /// </summary>
        private int lastSelected = 0;

        #endregion

        #region MonoBehaviour methods

        /// <summary>
        /// The delegate must be set before GetAvatars, because its ReloadData asks the delegate for
        /// the row count and the cells.
        /// </summary>
        private void OnEnable()
        {
            
            // tell the scroller that this script will be its delegate
            scroller.Delegate = this;
            GetAvatars();
            scrollRect.verticalNormalizedPosition += .01f;
        }
        #endregion

        #region API handling
        /// <summary>
        /// Rebuilds every row from the catalog and the user's data, then reloads the scroller. An
        /// owned avatar matching avatarId is Selected, and other owned ones are Selectable. Unowned
        /// ones are Purchasable at or above minLevel, otherwise Locked.
        /// </summary>
        public void GetAvatars()
        {
            var ownedItems = UserDataManager.getMyUserData().ownedItems;
            // A null set is replaced by an empty one and stored back on the user data, so later
            // reads see it empty, not null.
            if (ownedItems == null) ownedItems = UserDataManager.getMyUserData().ownedItems = new MySet<int>();
            HashSet<int> ownedAvatars = new HashSet<int>(ownedItems);
            avatarsCatalog = CatalogManager.GetCatalog().buyableItems
                .FindAll(x => x.item.btype == BuyableItem.Type.Avatar);

            _data.Clear();
            avatarShopItems.Clear();
            
            for (int i = 0; i < avatarsCatalog.Count; i++)
            {

                BuyableItemR item = avatarsCatalog[i];
                // An item priced zero or less counts as owned even when it is not in the set.
                var owned = ownedAvatars.Contains(item.itemId) || item.price <= 0;
                var shopIt = new AvatarShopItem()
                {
                    price = item.price,
                    id = item.itemId,
                    pid = item.item.pid,
                };
                if (owned)
                {
                    // The user's avatarId is compared with pid, not itemId.
                    if (UserDataManager.getMyUserData().avatarId ==  item.item.pid)
                    {
                        shopIt.state = ShopManager.AvaterState.Selected;
                        lastSelected = item.itemId;
                    }
                    else
                        shopIt.state =  ShopManager.AvaterState.Selectable;
                }
                else
                {
                    if (UserDataManager.getMyUserData().level >= item.minLevel)
                        shopIt.state =  ShopManager.AvaterState.Purchasable;
                    else
                        shopIt.state =  ShopManager.AvaterState.Locked;
                    
                }
                avatarShopItems.Add(shopIt);
                
            }

            // Rows are filled two at a time. Example: 5 avatars give rows (0,1), (2,3) and (4), so
            // 3 rows; 4 avatars give 2 rows. unpairedCount is 1 only for an odd count, which is also
            // the only case where i+1 reaches the count.
            int unpairedCount = avatarShopItems.Count%2;
            for (var i = 0; i < avatarShopItems.Count; i += 2)
            {
                
                if (i+1< avatarShopItems.Count)
                    _data.Add(new Data()
                    {
                        id = new[] {avatarShopItems[i].id, avatarShopItems[i+1].id},
                        pid = new[] {avatarShopItems[i].pid, avatarShopItems[i+1].pid},
                        price = new[] {avatarShopItems[i].price, avatarShopItems[i+1].price},
                        avaterState = new[] {avatarShopItems[i].state, avatarShopItems[i+1].state}
                    });
                else if (unpairedCount == 1)
                {
                    _data.Add(new Data()
                    {
                        id = new[] {avatarShopItems[i].id},
                        pid = new[] {avatarShopItems[i].pid},
                        price = new[] {avatarShopItems[i].price},
                        avaterState = new[] {avatarShopItems[i].state}
                    });
                }
            }
            
            // Runs after _data is complete, since the scroller reads rows through the delegate
            // while reloading.
            scroller.ReloadData();
        }

        /// <summary>
        /// Matches on pid. The break stops the search only inside the current row; later rows are
        /// still scanned. Only _data changes, so visible cells keep their state until they are set
        /// again.
        /// </summary>
        public void ChangeLastSelectedState(int lastSelect)
        {
            for (int i = 0; i < _data.Count; i++)
            {
                
                var d = _data[i];
                for (int j = 0; j < d.id.Length; j++)
                {
                    if (lastSelect == d.pid[j])
                    {
                        d.avaterState[j] = ShopManager.AvaterState.Selectable;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Updates the live cell views directly, matching on pid. Cells set up later read their
        /// state from _data, so _data needs the same change for it to last.
        /// </summary>
        public void SetLastState(int lastId)
        {
            foreach (Transform t in container )
            {
                // Children without a CellView are skipped.
                CellView cellView = t.GetComponent<CellView>();
                if (cellView != null)
                {
                    for (int i = 0; i < cellView.AvatarShopItems.Length; i++)
                    {
                        if (cellView.AvatarShopItems[i].pid == lastId)
                        {
                            cellView.AvatarShopItems[i].SetState(ShopManager.AvaterState.Selectable);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Matches on itemId, unlike the pid methods above, and changes every matching slot, not
        /// just the first.
        /// </summary>
        public void ChangeDataState(int id, ShopManager.AvaterState avaterState)
        {
            for (int i = 0; i < _data.Count; i++)
            {
                
                var d = _data[i];
                for (int j = 0; j < d.id.Length; j++)
                {
                    if (id == d.id[j])
                    {
                        d.avaterState[j] = avaterState;
                    }
                }
            }
        }
        
        /// <summary>
        /// Any Selected slot in any row becomes Selectable. Only _data changes, not the cells on
        /// screen.
        /// </summary>
        public void ResetState()
        {
            for (int i = 0; i < _data.Count; i++)
            {
                
                var d = _data[i];
                for (int j = 0; j < d.id.Length; j++)
                {
                    if (d.avaterState[j] == ShopManager.AvaterState.Selected)
                    {
                        d.avaterState[j] = ShopManager.AvaterState.Selectable;
                    }
                }
            }
        }
        

        public void LoadLargeDataButton_OnClick()
        {
            
        }

        public void LoadSmallDataButton_OnClick()
        {

        }
        #endregion

        #region EnhancedScroller Handlers

        /// <summary>
        /// This tells the scroller the number of cells that should have room allocated. This should be the length of your data array.
        /// </summary>
        /// <param name="scroller">The scroller that is requesting the data size</param>
        /// <returns>The number of cells</returns>
        public int GetNumberOfCells(EnhancedScroller scroller)
        {
            // each data element already holds a whole row of up to two items
            return _data.Count;
        }

        /// <summary>
        /// This tells the scroller the size a certain row should be. If the scroller is vertical, think of this as the
        /// height of the row. If the scroller is horizontal, think of this as the width of the row.
        /// </summary>
        /// <param name="scroller">The scroller that is requesting the row size</param>
        /// <param name="dataIndex">The index of the row that the scroller is requesting</param>
        /// <returns>
        /// The size of the row. If the scroller is vertical, this will be the height.
        /// If the scroller is horizontal, this will be the width.
        /// </returns>
        public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
        {
            // every row is 800 pixels in size
            if (dataIndex % 2 == 0)
                return 800f;
            // Both branches give 800, so even and odd rows have the same size.
            return 800f;
        }

        /// <summary>
        /// Gets the cell to be displayed. You can have numerous cell types, allowing variety in your list.
        /// Some examples of this would be headers, footers, and other grouping cells.
        /// </summary>
        /// <param name="scroller">The scroller requesting the cell</param>
        /// <param name="dataIndex">The index of the data that the scroller is requesting</param>
        /// <param name="cellIndex">The index of the list. This will likely be different from the dataIndex if the scroller is looping</param>
        /// <returns>The cell for the scroller to use</returns>
        public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
        {
            // first, we get a cell from the scroller by passing a prefab.
            // if the scroller finds one it can recycle it will do so, otherwise
            // it will create a new cell.
            CellView cellView = scroller.GetCellView(cellViewPrefab) as CellView;
           
            // now set the cell's data.
            cellView.SetData(_data[dataIndex]);

            return cellView;
        }
        #endregion
    }
}
