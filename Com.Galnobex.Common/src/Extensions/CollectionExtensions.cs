/*
 * Null-tolerant helpers over arrays, sequences, collections and dictionaries: chunking,
 * partitioning by a predicate, pairing two sequences, byte formatting, and lookups that give
 * defaults instead of throwing. Several build on each other: BytesToString and SafeExists use
 * SafeCount, and SafeSelectNonNull chains SafeSelect and SafeWhere. Most sequence results are lazy
 * LINQ queries or iterators, so work happens only when the caller enumerates them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Collections.Concurrent;

namespace Com.Galnobex.Common.Extensions
{
    public static class CollectionExtensions
    {
		/// <summary>
		/// The first element is returned only for a non-null, non-empty array; otherwise the
		/// supplied default is returned.
		/// </summary>
		public static T SafeFirstOrDefault<T>(this T[]? self, T defaultValue = default) 
            => self is { Length: > 0 } ? self[0] : defaultValue;

        /// <summary>
        /// Split a collection.
        /// </summary>
        [SuppressMessage("ReSharper", "PossibleMultipleEnumeration")]
        public static IEnumerable<IEnumerable<T>> Split<T>(this T[] array, int size)
        {
            // Float division rounds the chunk count up: 10 items with size 3 gives 3.33, so i runs
            // 0 to 3 and the last of four chunks holds one item.
            for (var i = 0; i < (float)array.Length / size; i++)
            {
                // Each chunk is a deferred Skip/Take over the array, so it reads the array
                // contents when it is enumerated.
                yield return array.Skip(i * size).Take(size);
            }
        }
        
        /// <summary>
        /// Split a collection.
        /// </summary>
        [SuppressMessage("ReSharper", "PossibleMultipleEnumeration")]
        public static IEnumerable<IEnumerable<T>> Split<T>(this IEnumerable<T> array, int size)
        {
            // Materialising once means the source is enumerated a single time, and every chunk
            // reads from this snapshot.
            T[] flat = array.ToArray();
            int flatLen = flat.Length;
            // Integer ceiling: 10 items with size 3 gives 3 full blocks plus 1 for the remainder,
            // so 4 in all.
            int blocks = flatLen / size + (flatLen % size > 0 ? 1 : 0);
            
            for (var i = 0; i < blocks; i++)
            {
                yield return flat.Skip(i * size).Take(size);
            }
        }

        /// <summary>
        /// Split a collection into match and non-match collections.
        /// We do this a lot, hence the explicit suppression.
        /// All remain immutable.
        /// </summary>
        [SuppressMessage("ReSharper", "PossibleMultipleEnumeration")]
        public static (T[], T[]) SplitOnMatch<T>(this IReadOnlyCollection<T> coll, Predicate<T> pred)
        {
            // The predicate runs twice per item, once in each pass, and both arrays keep source
            // order.
            T[] matched = coll.Where(t => pred(t)).ToArray();
            T[] remain = coll.Where(t => !pred(t)).ToArray();
            return (matched, remain);
        }

        public static T[] SubArray<T>(this T[] self, int start, int len)
        {
            T[] ret = new T[len];
            // Invalid bounds return the zero-filled array instead of throwing; for example, length
            // 5, start 3 and len 4 fail the check because 5 - 3 < 4.
            if (self == null || self.Length - start < len || start < 0 || len <= 0 || start >= self.Length)
                return ret;      
            Array.Copy(self, start, ret, 0, len);
            return ret;
        }

        /// <summary>
        /// Translate the array into a string
        /// </summary>
        public static string BytesToString(this byte[] data, bool hex = false)
        {
            // Each byte becomes a three-digit decimal such as "007" or a two-digit lowercase hex
            // such as "07", separated by spaces; null or empty input gives an empty string.
            return data.SafeCount() <= 0 ? string.Empty : string.Join(" ", data.Select(b => hex ? $"{b:x2}" : $"{b:000}"));
        }

        /// <summary>
        /// Aggregate that gives the default value for a null or empty collection instead of throwing.
        /// </summary>
        public static T? SafeAggregate<T>(this IEnumerable<T>? self, Func<T, T, T> func)
        {
            // A null or empty sequence yields default(T) where Aggregate itself would throw.
            return self != null && self.Any() ? self.Aggregate(func) : default;
        }

        public static int SafeCount<T>(this ICollection<T>? thisList)
        {
            return thisList?.Count ?? 0;
        }

        public static void ForEach<T>(this IEnumerable<T>? self, Action<T> action, bool collapse = false)
        {
            // With collapse set, the sequence is copied first, so the action may change the source
            // collection while the loop runs.
            if(self != null && action != null)
                foreach (T t in collapse ? self.ToArray() : self)
                    action(t);
        }

        public static bool SafeExists<T>(this ICollection<T>? thisList, Predicate<T> predicate)
        {
            // False for null or empty collections; otherwise the predicate is tested against an
            // array copy.
            return thisList.SafeCount() > 0 && Array.Exists(thisList.ToArray(), predicate);
        }

        public static IEnumerable<TResult> SafeSelect<TSource, TResult>(this IEnumerable<TSource>? self, Func<TSource, TResult> selector)
        {
            // A null source becomes an empty sequence, so chained calls need no null checks.
            return self != null ? self.Select(selector) : Array.Empty<TResult>();
        }
        
        
        public static IEnumerable<TSource> SafeWhere<TSource>(this IEnumerable<TSource>? self, Func<TSource,bool> predicate)
        {
            return self != null ? self.Where(predicate) : Array.Empty<TSource>();
        }
        
        public static TV[] SafeSelectNonNull<T, TV>(this IEnumerable<T>? self, Func<T, TV> selector) where T : class
        {
            // Results are projected first and null projections then dropped.
            return self.SafeSelect(selector).SafeWhere(arg => arg != null).ToArray();
        }

        public static T[] SafeSelectNonNull<T>(this IEnumerable<T>? self) where T : class
        {
            return self.SafeWhere(arg => arg != null).ToArray();
        }

        /// <summary>
        /// Pair every item from data source with a corresponding list of items found in the predicat
        /// </summary>
        public static IEnumerable<(TF,TS?)> PairWithAll<TF,TS>(this IEnumerable<TF> self, IEnumerable<TS> pw, Func<TF, TS,bool> predicate)
        {
            // A private copy of pw is consumed as matches are found, so the caller's sequence is
            // not changed.
            List<TS> pwl = pw.ToList();
                
            foreach (TF s in self)
            {
                TS? selm = default(TS);
                // Every remaining candidate matching s is removed and the last one kept as the
                // partner. ToArray is needed because the list changes inside the loop. A source
                // item with no match is paired with default(TS).
                foreach (TS pp in pwl.Where(a => predicate(s, a)).ToArray())
                {
                    selm = pp;
                    pwl.Remove(pp);
                }
                yield return (s, selm);    
            }
        }
        
        /// <summary>
        /// Pair every item from data source with a corresponding item found in the predicat.  Remove matches
        /// as we go, such that matches are 1-2-1 per the Where clause, not 1-n where n is all items matching
        /// the clause
        /// </summary>
        public static IEnumerable<(TF,TS)> PairWith<TF,TS>(this IEnumerable<TF> self, IEnumerable<TS> pw, Func<TF, TS,bool> predicate)
        {
            List<TS> pwl = pw.ToList();
                
            foreach (TF s in self)
            {
                // Only the first remaining match is yielded and removed. The break comes before
                // the Where enumerator advances again over the changed list. Source items with no
                // match produce no pair.
                foreach (TS p in pwl.Where(a => predicate(s, a)))
                {
                    yield return (s, p);
                    pwl.Remove(p);
                    break;
                }
            }
        }

        public static TV? SafeLookup<TK, TV>(this IDictionary<TK,TV>? dict, TK key, TV? defVal = default)
        {
            // A null dictionary or a missing key returns defVal.
            return dict != null && dict.TryGetValue(key, out TV? ret) ? ret : defVal;
        }
        
        public static TV? SafeLookupWithCreate<TK, TV>(this IDictionary<TK,TV>? dict, TK key, Func<TV?> defFunc, Action<TV?>? actionIfFound = null)
        {
            if (dict != null)
            {
                // A found value is passed to actionIfFound and returned. A missing key stores and
                // returns defFunc's result. A null dictionary or a null defFunc returns default.
                if (dict.TryGetValue(key, out TV? ret))
                {
                    actionIfFound?.Invoke(ret);
                    return ret;
                }

                if (defFunc != null)
                {
                    TV val = defFunc();
                    dict[key] = val;
                    return val;
                }
            }

            return default(TV);
        }
        
    }
}
