/*
 * Keeps one IDraravoContext for each combination of data path, company and date, so repeated
 * requests reuse an opened context instead of building a new one. ContextCache is a lazily created
 * singleton. GetContext holds a lock while it first drops every entry unused for more than four
 * minutes, then either returns a cached context with its LastUsed refreshed or creates, configures
 * and stores a new one. Keys are compared with ContextParametersEqualityComparer, so equal field
 * values select an entry, not the same object.
 */
using Draravo;
using EvveVia;
using log4net;
using RestApiServer.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RestApiServer
{
    public class ContextParameters
    {
        public string Path { get; set; }
        public string Company { get; set; }
        public DateTime? Date { get; set; }
    }

    public class CachedContext
    {
        public IDraravoContext Context { get; set; }
        public DateTime LastUsed { get; set; }
    }

    public class ContextParametersEqualityComparer : IEqualityComparer<ContextParameters>
    {
        public bool Equals(ContextParameters x, ContextParameters y)
        {
            if (x.Path != y.Path)
            {
                return false;
            }

            if (x.Company != y.Company)
            {
                return false;
            }

            // Dates compare exactly, time included, so the same day at 00:00 and at 12:00 gives
            // two separate entries.
            if (x.Date != y.Date)
            {
                return false;
            }

            return true;
        }

        public int GetHashCode(ContextParameters param)
        {
            // The hash sums only the parts that are set, so keys that Equals finds equal always
            // get equal hashes.
            var hCode = param.Path.GetHashCode();
            if (param.Company != null)
            {
                hCode += param.Company.GetHashCode();
            }

            if (param.Date != null)
            {
                hCode += param.Date.GetHashCode();
            }

            return hCode;
        }
    }

    public sealed class ContextCache
    {
        private ILog _log = AppInfo.Instance.Log;
        private static Dictionary<ContextParameters, CachedContext> _allContexts;

        private static readonly Lazy<ContextCache> lazy =
             new Lazy<ContextCache>(() => new ContextCache());

        public static ContextCache Instance { get { return lazy.Value; } }

        private ContextCache()
        {
            Clear();
        }

        public void Clear()
        {
            _allContexts = new Dictionary<ContextParameters, CachedContext>(new ContextParametersEqualityComparer());
        }

        public IDraravoContext GetContext(string path, string company = null, DateTime? date = null)
        {
            lock (_allContexts)
            {
                var param = new ContextParameters
                {
                    Path = path,
                    Company = company,
                    Date = date
                };

                InvalidateOld(param);

                if (_allContexts.ContainsKey(param))
                {
                    var entry = _allContexts[param];
                    entry.LastUsed = DateTime.Now;
                    return entry.Context;
                }

                // If SelectCompany or the fiscal year selection throws, nothing is added, so the
                // next call with the same key tries again.
                IDraravoContext context = new DraravoContext(path);

                // An empty company selects no company but still forms a different key than null. A
                // date given without a company becomes part of the key but is not applied.
                if (!string.IsNullOrEmpty(company))
                {
                    context.SelectCompany(company);

                    if (date != null)
                    {
                        SelectFiscalYearFromDateOrSelectLastOpen(context, date.Value);
                    }
                }

                _allContexts.Add(param, new CachedContext { Context = context, LastUsed = DateTime.Now });

                return context;
            }
        }

        /// <summary>
        /// Ta bort alla entries som inte använts på för länge, inte bara den som efterfrågas.
        /// </summary>
        private void InvalidateOld(ContextParameters param)
        {
            // Keys are copied to a list first, because removing from the dictionary while
            // enumerating its keys would throw. With the four-minute limit, an entry last used 4
            // min 1 s ago is removed, while one used exactly 4 min ago is kept.
            foreach (var key in _allContexts.Keys.ToList())
            {
                var elapsed = DateTime.Now - _allContexts[key].LastUsed;
                if (elapsed > new TimeSpan(0, 4, 0))
                {
                    _allContexts.Remove(key);
                }
            }
        }

        /// <summary>
        /// Only ItemNotFoundException leads to the fallback; any other exception passes out of
        /// GetContext, and nothing is cached.
        /// </summary>
        private void SelectFiscalYearFromDateOrSelectLastOpen(IDraravoContext context, DateTime date)
        {
            try
            {
                context.SelectFiscalYear(date);
            }
            catch (ItemNotFoundException)
            {
                // Om ingen matchar, välj sista öppna bokföringsåret.
                context.SelectLastOpenFiscalYear();
            }
        }
    }
}
