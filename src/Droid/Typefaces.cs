/*
 * Loads a font from the app assets once for each asset path and returns the cached Typeface on
 * later calls, with one static cache shared by all callers.
 */
using Android.Content;
using Android.Graphics;
using Java.Lang;
using JalvaLix.Core.Logging;
using System.Collections.Generic;

namespace JalvaLix.Droid
{
    public class Typefaces
    {
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Guarded by the lock in GetTypeface, so concurrent calls do not add the same path twice.
        /// </summary>
        private static readonly Dictionary<string, Typeface> _cache = new Dictionary<string, Typeface>();

        public static Typeface GetTypeface(Context context, string assetPath)
        {
            lock (_cache)
            {
                try
                {
                    if (!_cache.ContainsKey(assetPath))
                    {
                        Typeface t = Typeface.CreateFromAsset(context.Assets, assetPath);
                        _cache.Add(assetPath, t);
                    }
                }
                catch (System.Exception ex)
                {
                    // A failed load is logged and returns null without caching anything, so the
                    // next call for that path tries again.
                    log.Error(ex);
                    return null;
                }

                return _cache[assetPath];
            }
        }
    }
}
