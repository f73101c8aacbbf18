// Stand-in for the online database: one in-memory tree per process; every call completes at once.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Firebase.Database
{
    public class FirebaseDatabase
    {
        public static FirebaseDatabase DefaultInstance { get; } = new FirebaseDatabase();

        // The whole tree: null, a leaf value, or a Dictionary<string, object> of children.
        internal object root;

        public DatabaseReference RootReference
        {
            get { return new DatabaseReference(this, new string[0]); }
        }

        internal static string[] Split(string path)
        {
            return path.Split('/', StringSplitOptions.RemoveEmptyEntries);
        }

        // Writes value (null removes) at path below node and returns the node; empty nodes disappear.
        internal static object Put(object node, string[] path, int i, object value)
        {
            if (i == path.Length)
            {
                return value;
            }
            Dictionary<string, object> children = node as Dictionary<string, object>;
            if (children == null)
            {
                if (value == null)
                {
                    return node;
                }
                children = new Dictionary<string, object>();
            }
            object child;
            children.TryGetValue(path[i], out child);
            child = Put(child, path, i + 1, value);
            if (child == null)
            {
                children.Remove(path[i]);
            }
            else
            {
                children[path[i]] = child;
            }
            return children.Count > 0 ? children : null;
        }

        internal static object Get(object node, string[] path)
        {
            foreach (string key in path)
            {
                Dictionary<string, object> children = node as Dictionary<string, object>;
                if (children == null || !children.TryGetValue(key, out node))
                {
                    return null;
                }
            }
            return node;
        }

        // A copy of a written value as the database keeps it: whole numbers as long, others as double.
        internal static object Normalize(object value)
        {
            switch (value)
            {
                case IDictionary<string, object> map:
                    Dictionary<string, object> children = new Dictionary<string, object>();
                    foreach (KeyValuePair<string, object> pair in map)
                    {
                        object child = Normalize(pair.Value);
                        if (child != null)
                        {
                            children[pair.Key] = child;
                        }
                    }
                    return children.Count > 0 ? children : null;
                case float or double or decimal:
                    double d = Convert.ToDouble(value);
                    return d == Math.Floor(d) && Math.Abs(d) < 9e18 ? (object)(long)d : d;
                case sbyte or byte or short or ushort or int or uint or long or ulong:
                    return Convert.ToInt64(value);
            }
            return value;
        }

        internal static object Copy(object value)
        {
            Dictionary<string, object> children = value as Dictionary<string, object>;
            return children == null ? value : children.ToDictionary(p => p.Key, p => Copy(p.Value));
        }
    }

    public class DatabaseReference
    {
        readonly FirebaseDatabase db;
        readonly string[] path;

        internal DatabaseReference(FirebaseDatabase db, string[] path)
        {
            this.db = db;
            this.path = path;
        }

        public string Key
        {
            get { return path.Length > 0 ? path[path.Length - 1] : null; }
        }

        public DatabaseReference Child(string pathString)
        {
            return new DatabaseReference(db, path.Concat(FirebaseDatabase.Split(pathString)).ToArray());
        }

        public Task UpdateChildrenAsync(IDictionary<string, object> update)
        {
            foreach (KeyValuePair<string, object> pair in update)
            {
                string[] full = path.Concat(FirebaseDatabase.Split(pair.Key)).ToArray();
                db.root = FirebaseDatabase.Put(db.root, full, 0, FirebaseDatabase.Normalize(pair.Value));
            }
            return Task.CompletedTask;
        }

        public Task RemoveValueAsync()
        {
            db.root = FirebaseDatabase.Put(db.root, path, 0, null);
            return Task.CompletedTask;
        }

        public Task<DataSnapshot> GetValueAsync()
        {
            object value = FirebaseDatabase.Copy(FirebaseDatabase.Get(db.root, path));
            return Task.FromResult(new DataSnapshot(Key, value));
        }
    }

    public class DataSnapshot
    {
        readonly object value;

        internal DataSnapshot(string key, object value)
        {
            Key = key;
            this.value = value;
        }

        public string Key { get; private set; }

        public object Value
        {
            get { return value; }
        }

        public DataSnapshot Child(string path)
        {
            string[] keys = FirebaseDatabase.Split(path);
            return new DataSnapshot(keys.Length > 0 ? keys[keys.Length - 1] : Key, FirebaseDatabase.Get(value, keys));
        }

        public IEnumerable<DataSnapshot> Children
        {
            get
            {
                Dictionary<string, object> children = value as Dictionary<string, object>;
                if (children == null)
                {
                    return Enumerable.Empty<DataSnapshot>();
                }
                return children.OrderBy(p => p.Key, StringComparer.Ordinal).Select(p => new DataSnapshot(p.Key, p.Value)).ToList();
            }
        }
    }
}
