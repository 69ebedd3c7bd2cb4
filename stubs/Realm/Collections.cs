// Stands in for the unserved Realm .NET package: live query results (All<T>, backlinks) and lists, run as LINQ to
// objects over a snapshot of the Store taken at each enumeration, and their change notifications. Notifications are
// delivered after the commit, synchronously on the committing thread or, for a subscriber on another thread that has a
// SynchronizationContext, through it; the first callback (changes == null) is delivered inside SubscribeForNotifications.
namespace Realms
{
    using System;
    using System.Collections;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Reflection;
    using System.Runtime.ExceptionServices;

    public interface IRealmCollection<T> : IReadOnlyList<T> { }

    public class ChangeSet
    {
        internal ChangeSet(int[] inserted, int[] modified, int[] deleted)
        {
            InsertedIndices = inserted;
            ModifiedIndices = modified;
            DeletedIndices = deleted;
        }

        public int[] InsertedIndices { get; }
        public int[] ModifiedIndices { get; }
        public int[] DeletedIndices { get; }
    }

    public delegate void NotificationCallbackDelegate<T>(IRealmCollection<T> sender, ChangeSet changes, Exception error);

    public static class CollectionExtensions
    {
        public static IDisposable SubscribeForNotifications<T>(this IQueryable<T> results, NotificationCallbackDelegate<T> callback)
            => Subscribe(results, callback);

        public static IDisposable SubscribeForNotifications<T>(this IList<T> list, NotificationCallbackDelegate<T> callback)
            => Subscribe(list, callback);

        static IDisposable Subscribe<T>(object collection, NotificationCallbackDelegate<T> callback)
        {
            var store = (collection as RealmResults<T>)?.Store ?? (collection as RealmList<T>)?.Store
                ?? throw new ArgumentException("Notifications are only available on collections that come from a Realm.");
            var sender = (IRealmCollection<T>)collection;
            var subscription = new Subscription(store, () => sender.Cast<object>().ToList(), changes => callback(sender, changes, null));
            // This first callback has already run when SubscribeForNotifications returns, where
            // Realm delivers it later, from the thread's run loop.
            Store.Deliver(() => callback(sender, null, null));
            return subscription;
        }
    }

    internal class Subscription : IDisposable
    {
        readonly Store _store;
        readonly Func<List<object>> _items;
        readonly Action<ChangeSet> _fire;
        readonly System.Threading.SynchronizationContext _context = System.Threading.SynchronizationContext.Current;
        List<object> _last;

        public Subscription(Store store, Func<List<object>> items, Action<ChangeSet> fire)
        {
            _store = store;
            _items = items;
            _fire = fire;
            _last = items();
            lock (store)
            {
                store.Subs.Add(this);
                if (_context != null) store.Loop = _context;
            }
        }

        public void Check(HashSet<Row> modified)
        {
            // Like Realm, a commit on another thread reaches the subscriber on its own thread (the main thread's queue).
            if (_context != null && System.Threading.SynchronizationContext.Current != _context)
            {
                _context.Post(_ => { lock (_store) if (!_store.Subs.Contains(this)) return; Check(modified); }, null);
                return;
            }
            // When the commit and the subscription share a thread, or the subscription has no
            // SynchronizationContext, the callback runs inside Commit itself; Realm would call it
            // on a later turn of the run loop.
            lock (this)
            {
                var now = _items();
                var before = new HashSet<object>(_last, ReferenceEqualityComparer.Instance);
                var after = new HashSet<object>(now, ReferenceEqualityComparer.Instance);
                var deleted = Indices(_last, x => !after.Contains(x));
                var inserted = Indices(now, x => !before.Contains(x));
                // ModifiedIndices here are positions in the new list; in Realm they are positions
                // before the change, and NewModifiedIndices gives those after it.
                var changed = Indices(now, x => before.Contains(x) && x is RealmObject o && modified.Contains(o._row));
                _last = now;
                // Only inserts, deletes and modified rows count, and there are no moves: a reorder
                // of the same rows, say [a, b] becoming [b, a], fires nothing, where Realm reports
                // it as moves.
                if (deleted.Length + inserted.Length + changed.Length > 0)
                {
                    _fire(new ChangeSet(inserted, changed, deleted));
                }
            }
        }

        static int[] Indices(List<object> items, Func<object, bool> test) => Enumerable.Range(0, items.Count).Where(i => test(items[i])).ToArray();

        public void Dispose()
        {
            lock (_store) _store.Subs.Remove(this);
        }
    }

    internal abstract class ListBase
    {
        internal readonly Store Store;
        protected ListBase(Store store) { Store = store; }
        public abstract Row[] Rows();
        public abstract Array Items();
        public abstract void Reset(IEnumerable items);
        public abstract bool Contains(Row row);
        public abstract void RemoveRow(Row row);
    }

    // A managed list property: the list itself is the storage, so it is live. Objects put in it are added to the Realm.
    internal class RealmList<T> : ListBase, IList<T>, IRealmCollection<T>
    {
        readonly List<T> _items = new List<T>();

        internal RealmList(Store store) : base(store) { }

        public int Count { get { lock (Store) return _items.Count; } }
        public bool IsReadOnly => false;

        public T this[int index]
        {
            get { lock (Store) return _items[index]; }
            set { lock (Store) { Store.CheckWrite(); _items[index] = Managed(value); } }
        }

        public void Add(T item) { lock (Store) { Store.CheckWrite(); _items.Add(Managed(item)); } }
        public void Insert(int index, T item) { lock (Store) { Store.CheckWrite(); _items.Insert(index, Managed(item)); } }
        public void Clear() { lock (Store) { Store.CheckWrite(); _items.Clear(); } }
        public void RemoveAt(int index) { lock (Store) { Store.CheckWrite(); _items.RemoveAt(index); } }
        public bool Contains(T item) => IndexOf(item) >= 0;
        public int IndexOf(T item) { lock (Store) return _items.FindIndex(x => Same(x, item)); }
        public void CopyTo(T[] array, int arrayIndex) { lock (Store) _items.CopyTo(array, arrayIndex); }
        public IEnumerator<T> GetEnumerator() { lock (Store) return _items.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public bool Remove(T item)
        {
            lock (Store)
            {
                Store.CheckWrite();
                var index = IndexOf(item);
                if (index >= 0) _items.RemoveAt(index);
                return index >= 0;
            }
        }

        T Managed(T item) => item is RealmObject o ? (T)(object)Store.Add(o, false, null)._row.Obj : item;

        static bool Same(T a, T b) => a is RealmObject x ? b is RealmObject y && (x == y || x._row != null && x._row == y._row) : Equals(a, b);

        static Row RowOf(T item) => ((RealmObject)(object)item)._row;

        public override Row[] Rows() => _items.Select(RowOf).ToArray();
        public override Array Items() => _items.ToArray();
        public override bool Contains(Row row) => _items.Any(x => RowOf(x) == row);
        public override void RemoveRow(Row row) => _items.RemoveAll(x => RowOf(x) == row);

        public override void Reset(IEnumerable items)
        {
            var list = items.Cast<T>().ToList();
            _items.Clear();
            _items.AddRange(list);
        }
    }

    internal interface IRoot
    {
        IEnumerable Snapshot();
    }

    // All<T>() and backlinks: a root holds the source; Where/OrderBy/... build new results over the same root.
    internal class RealmResults<T> : IOrderedQueryable<T>, IQueryProvider, IRealmCollection<T>, IRoot
    {
        static readonly IQueryProvider Linq = new EnumerableQuery<T>(new T[0]);
        static readonly ConcurrentDictionary<MethodInfo, MethodInfo> Direct = new ConcurrentDictionary<MethodInfo, MethodInfo>();
        internal readonly Store Store;
        readonly Func<IEnumerable> _source;

        internal RealmResults(Store store, Func<IEnumerable> source)
        {
            Store = store;
            _source = source;
            Expression = Expression.Constant(this);
        }

        internal RealmResults(Store store, Expression expression)
        {
            Store = store;
            Expression = expression;
        }

        public Type ElementType => typeof(T);
        public Expression Expression { get; }
        public IQueryProvider Provider => this;
        int IReadOnlyCollection<T>.Count => Enumerable.Count(this);
        T IReadOnlyList<T>.this[int index] => Enumerable.ElementAt(this, index);

        IEnumerable IRoot.Snapshot() => (_source != null ? _source().Cast<T>() : this).ToArray();

        public IEnumerator<T> GetEnumerator()
        {
            if (_source != null) return _source().Cast<T>().GetEnumerator();
            // Evaluated whole under the store's lock: a write on another thread must not delete rows the query is reading.
            lock (Store) return Linq.CreateQuery<T>(QueryRewriter.Prepare(Expression)).ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public IQueryable<TElement> CreateQuery<TElement>(Expression expression) => new RealmResults<TElement>(Store, expression);
        public IQueryable CreateQuery(Expression expression) => throw new NotSupportedException();
        public TResult Execute<TResult>(Expression expression) => (TResult)Execute(expression);

        public object Execute(Expression expression)
        {
            // Calls such as FirstOrDefault(), Count() or ElementAt(i) straight on a root skip compiling an expression.
            if (expression is MethodCallExpression m && m.Method.DeclaringType == typeof(Queryable) && m.Arguments[0] is ConstantExpression c && c.Value is IRoot root
                && m.Method.GetGenericArguments().Length == 1 && m.Arguments.Skip(1).All(a => a is ConstantExpression))
            {
                var method = Direct.GetOrAdd(m.Method, q => typeof(Enumerable).GetMethods()
                    .Where(e => e.Name == q.Name && e.IsGenericMethodDefinition && e.GetGenericArguments().Length == 1 && e.GetParameters().Length == q.GetParameters().Length)
                    .Select(e => e.MakeGenericMethod(q.GetGenericArguments()))
                    .FirstOrDefault(e => e.GetParameters().Skip(1).Select(p => p.ParameterType).SequenceEqual(q.GetParameters().Skip(1).Select(p => p.ParameterType))));
                if (method != null)
                {
                    try
                    {
                        return method.Invoke(null, m.Arguments.Skip(1).Select(a => ((ConstantExpression)a).Value).Prepend(root.Snapshot()).ToArray());
                    }
                    catch (TargetInvocationException e)
                    {
                        ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    }
                }
            }
            // The query runs as LINQ to objects over snapshots, so any operator works here,
            // including Select, GroupBy or Join, which Realm's query engine rejects with
            // NotSupportedException.
            lock (Store) return Linq.Execute(QueryRewriter.Prepare(expression));
        }
    }

    // Swaps each root for a snapshot, and gives null instead of NullReferenceException where a query reads through a
    // null link (Realm's query engine does not throw there): a.B.C is null when a.B is, and s.Method(...) on a null
    // string is false.
    internal class QueryRewriter : ExpressionVisitor
    {
        static readonly QueryRewriter Instance = new QueryRewriter();

        public static Expression Prepare(Expression expression) => Instance.Visit(expression);

        protected override Expression VisitConstant(ConstantExpression node)
            => node.Value is IRoot root ? Expression.Constant(root.Snapshot().AsQueryable()) : node;

        protected override Expression VisitMember(MemberExpression node)
        {
            var member = (MemberExpression)base.VisitMember(node);
            var inner = member.Expression;
            if (inner == null || inner.Type.IsValueType || inner is ParameterExpression || inner is ConstantExpression) return member;
            return Expression.Condition(Expression.ReferenceEqual(inner, Expression.Constant(null, inner.Type)), Expression.Default(member.Type), member);
        }

        protected override Expression VisitMethodCall(MethodCallExpression node)
        {
            var call = (MethodCallExpression)base.VisitMethodCall(node);
            if (call.Object == null || call.Object.Type != typeof(string) || call.Type != typeof(bool) || call.Object is ConstantExpression) return call;
            return Expression.AndAlso(Expression.ReferenceNotEqual(call.Object, Expression.Constant(null, typeof(string))), call);
        }
    }
}
