// Stand-in for ADSI (System.DirectoryServices): DirectorySearcher over a paged LDAP search.
using System;
using System.Collections;
using System.Collections.Generic;

namespace System.DirectoryServices
{
    public enum SearchScope
    {
        OneLevel = 1,
        Subtree = 2
    }

    public class DirectorySearcher : IDisposable
    {
        readonly DirectoryEntry root;

        public DirectorySearcher(DirectoryEntry searchRoot)
        {
            root = searchRoot;
            Filter = "(objectClass=*)";
            SearchScope = SearchScope.Subtree;
        }

        public string Filter { get; set; }
        public int PageSize { get; set; }
        public bool CacheResults { get; set; }
        public SearchScope SearchScope { get; set; }

        public SearchResultCollection FindAll()
        {
            return new SearchResultCollection(new ArrayList((ICollection)root.Search(Filter, SearchScope)));
        }

        // 検索は FindAll の中で終わっていて、持っているものは無い
        public void Dispose()
        {
        }
    }

    public class SearchResultCollection : IEnumerable, IDisposable
    {
        readonly ArrayList results;

        internal SearchResultCollection(ArrayList results)
        {
            this.results = results;
        }

        public int Count
        {
            get { return results.Count; }
        }

        public IEnumerator GetEnumerator()
        {
            return results.GetEnumerator();
        }

        public void Dispose()
        {
            results.Clear();
        }
    }

    public class SearchResult
    {
        internal SearchResult(string path, Dictionary<string, object[]> values)
        {
            Path = path;
            Properties = new ResultPropertyCollection(values);
        }

        public string Path { get; private set; }
        public ResultPropertyCollection Properties { get; private set; }
    }

    public class ResultPropertyCollection
    {
        readonly Dictionary<string, object[]> values;

        internal ResultPropertyCollection(Dictionary<string, object[]> values)
        {
            this.values = values;
        }

        public ResultPropertyValueCollection this[string name]
        {
            get
            {
                object[] v;
                return new ResultPropertyValueCollection(values.TryGetValue(name, out v) ? v : new object[0]);
            }
        }
    }

    public class ResultPropertyValueCollection
    {
        readonly object[] values;

        internal ResultPropertyValueCollection(object[] values)
        {
            this.values = values;
        }

        public object this[int index]
        {
            get { return values[index]; }
        }
    }
}
