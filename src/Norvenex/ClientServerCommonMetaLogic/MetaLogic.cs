/*
 * Looks up the catalog product whose id equals sku, adds its gem amount to the client user data,
 * raises the coin-change trigger and returns the amount added.
 */
using RALVORIAStandalone.Core.ClientMessage;
using Norvenex.Entity;
using Norvenex.PWF.Messages;

namespace Norvenex.ClientServerCommonMetaLogic
{
    class MetaLogic
    {
        Catalog catalog;
        MyClientUserData ud;
        public MetaLogic(Catalog c, MyClientUserData ud) {
            this.catalog = c;
            this.ud = ud;
        }

        public long IAPAction(string sku, string token = null) {
            var prod = catalog.products.Find((x)=>x.id == sku);
            ud.gem += prod.realGem;
            ud.triggerCoinChange();
            return prod.realGem;
        }
    }
}
