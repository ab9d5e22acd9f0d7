/*
 * Keeps one catalog in a static field. It is loaded lazily from the stored "catalog" preference on
 * first read, and set writes each new value back to that preference.
 */
using UnityEngine;

public class CatalogManager
{
    private static Norvenex.Entity.Catalog instance = null;

    public static Norvenex.Entity.Catalog GetCatalog()
    {
        // If the stored preference is null, instance stays null, so each later call reads the
        // preference again.
        if (instance == null)
        {
            loadCatalog();
        }
        return instance;
    }

    public static void set(Norvenex.Entity.Catalog c)
    {
        instance = c;
        RALVORIA.Common.Config.SetPref("catalog", c);
    }
    private static Norvenex.Entity.Catalog loadCatalog()
    {
        instance = RALVORIA.Common.Config.GetPref<Norvenex.Entity.Catalog>("catalog", null);
        return instance;
    }
}
