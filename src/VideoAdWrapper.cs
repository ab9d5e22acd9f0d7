using System;
using System.Collections.Generic;
using Norvenex.Entity;
using RALVORIA.Common;

/// <summary>
/// Glue between FreeGemMenu and the video ad handlers. Init creates one handler for each provider
/// the catalog lists (videoAdProviders, in that order); PlayVideo asks them in turn for an ad,
/// plays the first one that has an ad and reports that handler's provider.
/// </summary>
public static class VideoAdWrapper
{
    /// <summary>
    /// Seconds each handler gets to find an ad.
    /// </summary>
    const float requestTimeout = 10;

    static List<BaseVideoAdHandler> handlers;

    /// <summary>
    /// Called on every refresh of the free-gem panel; the handlers are created only the first time.
    /// </summary>
    public static void Init()
    {
        if (handlers != null)
        {
            return;
        }
        handlers = new List<BaseVideoAdHandler>();
        foreach (var provider in CatalogManager.GetCatalog().videoAdProviders)
        {
            BaseVideoAdHandler handler;
            switch (provider)
            {
                case Catalog.VideoAdProvider.Tapsell:
                    handler = BaseVideoAdHandler.Create<TapsellVideoAdHandler>(provider.ToString());
                    break;
                case Catalog.VideoAdProvider.Test:
                    handler = BaseVideoAdHandler.Create<TestVideoAdHandler>(provider.ToString());
                    break;
                default:
                    // The project has no handler for the other providers.
                    continue;
            }
            handler.Init();
            handlers.Add(handler);
        }
    }

    /// <summary>
    /// onResult gets (null, provider, true) once a video was watched to the end, or an error with
    /// the reason and false.
    /// </summary>
    public static void PlayVideo(Action<Error, Catalog.VideoAdProvider, bool> onResult)
    {
        Init();
        PlayFrom(0, onResult);
    }

    static void PlayFrom(int index, Action<Error, Catalog.VideoAdProvider, bool> onResult)
    {
        if (index >= handlers.Count)
        {
            onResult(Error.CreateLocalError(Localize.Get("No video is available right now, please try again later")), Catalog.VideoAdProvider.None, false);
            return;
        }
        var handler = handlers[index];
        handler.RequestAd(requestTimeout, hasAd =>
        {
            if (!hasAd)
            {
                PlayFrom(index + 1, onResult);
                return;
            }
            handler.Play((success, message) =>
            {
                Catalog.VideoAdProvider provider;
                if (!Enum.TryParse(handler.Provider, out provider))
                {
                    provider = Catalog.VideoAdProvider.None;
                }
                onResult(success ? null : Error.CreateLocalError(message), provider, success);
            });
        });
    }
}
