/*
 * Loads a graph of entities from an XML store file into the list properties of an application
 * context, and writes the graph back after each transaction. The constructor finds the context's
 * entity collections by attribute, splits them into roots and owned collections, then applies the
 * stored document. ExecuteTransaction runs caller code and then Commit, which walks compositions
 * from the roots to decide which entities live, checks aggregation references, rewrites the file
 * and refreshes the owned collections. On any failure Apply puts every known object back from the
 * last committed document, changing existing instances and lists in place so anyone holding them
 * sees the old state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Technewlogic.ObjectLounge
{
    /// <summary>
    /// Keeps the entities of an application context in a store file and changes them in transactions.
    /// </summary>
    /// <typeparam name="T">The type of the application context.</typeparam>
    public class Engine<T>
    {
        /// <summary>
        /// Public and non-public instance members, so private setters and identity fields are
        /// reached as well.
        /// </summary>
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        readonly FileStream _file;
        readonly List<PropertyInfo> _collections;
        readonly List<PropertyInfo> _roots;
        /// <summary>
        /// Entity types by their simple name, which is also their XML element name; ToDictionary
        /// throws when two collections share an element type or two element types share a name.
        /// </summary>
        readonly Dictionary<string, Type> _types;
        /// <summary>
        /// Every entity that the store or the last commit knows, by identity; Find reuses these, so
        /// references and rollbacks keep the same instances.
        /// </summary>
        Dictionary<Guid, object> _entities = new Dictionary<Guid, object>();
        /// <summary>
        /// The document last written, kept in memory so a rollback never reads the file again.
        /// </summary>
        XElement _committed;
        /// <summary>
        /// Gates CreateInstance; true only while ExecuteTransaction runs.
        /// </summary>
        bool _inTransaction;

        internal Engine(string path, T context)
        {
            ApplicationContext = context;
            _collections = typeof(T).GetProperties(Members).Where(p => p.IsDefined(typeof(EntityCollectionAttribute))).ToList();
            _types = _collections.Select(c => ElementType(c.PropertyType)).ToDictionary(t => t.Name);
            // Element types of every composition property of every entity type. For example, if a
            // blog's posts are a composition, the posts collection is owned: Refresh fills it
            // instead of the "in" attribute.
            var owned = _types.Values.SelectMany(Properties).Where(p => p.IsDefined(typeof(CompositionAttribute))).Select(p => ElementType(p.PropertyType)).ToList();
            // Roots are the collections whose element type no composition holds; Commit starts its
            // walk from them.
            _roots = _collections.Where(c => !owned.Contains(ElementType(c.PropertyType))).ToList();
            foreach (var collection in _collections)
            {
                // Each collection gets a fresh observable list before Apply, which from then on
                // only changes lists in place.
                collection.SetValue(context, NewList(collection.PropertyType));
            }

            // FileShare.None keeps the file locked until Close, so a second engine on the same
            // path fails with an IOException.
            _file = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
            // A new or empty file starts as an empty store element.
            _committed = _file.Length > 0 ? XElement.Load(_file) : new XElement("store");
            Apply(_committed);
        }

        /// <summary>
        /// Gets the application context whose entity collections this engine fills.
        /// </summary>
        public T ApplicationContext { get; private set; }

        /// <summary>
        /// Creates a new entity whose lists are empty. Only inside <see cref="ExecuteTransaction"/>.
        /// </summary>
        public TEntity CreateInstance<TEntity>() where TEntity : new()
        {
            if (!_inTransaction)
            {
                throw new InvalidOperationException("Instances can only be created inside ExecuteTransaction.");
            }

            var entity = new TEntity();
            // Only properties declared as IList<T> get a list here; other properties keep what the
            // constructor set.
            foreach (var property in Properties(typeof(TEntity)).Where(p => IsList(p.PropertyType)))
            {
                property.SetValue(entity, NewList(property.PropertyType));
            }

            return entity;
        }

        /// <summary>
        /// Runs <paramref name="action"/> and commits its changes to the store. When either throws, every
        /// entity and collection is put back to its last committed state and the exception is rethrown.
        /// </summary>
        public void ExecuteTransaction(Action action)
        {
            _inTransaction = true;
            try
            {
                // Commit runs inside the try, so a failed aggregation check or write rolls back
                // just like a throwing action.
                action();
                Commit();
            }
            catch
            {
                // Entities created by the action are not in the committed document, so Restore and
                // Refresh drop them from every collection.
                Apply(_committed);
                throw;
            }
            finally
            {
                _inTransaction = false;
            }
        }

        /// <summary>
        /// Releases the store file.
        /// </summary>
        public void Close()
        {
            _file.Dispose();
        }

        void Commit()
        {
            // Reachable entities in discovery order; anything not reached from a root through
            // compositions is left out of this commit, which is how removing an owner deletes what
            // it owns.
            var live = new List<object>();
            foreach (var root in _roots)
            {
                foreach (var entity in Collection(root))
                {
                    Visit(entity, live);
                }
            }

            // An aggregation may only point at a surviving entity; otherwise StateException is
            // thrown before anything is written, and ExecuteTransaction rolls back.
            foreach (var entity in live)
            {
                foreach (var property in Properties(entity.GetType()).Where(p => p.IsDefined(typeof(AggregationAttribute))))
                {
                    var target = property.GetValue(entity);
                    if (target != null && !live.Contains(target))
                    {
                        throw new StateException(string.Format("{0} is not in the store, but {1} still uses it as {2}.", Describe(target), Describe(entity), property.Name));
                    }
                }
            }

            var store = new XElement("store", live.Select(Save));
            // Truncates first so a shorter document leaves no old bytes behind.
            _file.SetLength(0);
            store.Save(_file);
            _file.Flush();
            // The committed document and the identity map switch over only after the write
            // succeeds, so a failing save still rolls back to the previous state.
            _committed = store;
            // Dropped entities leave the map here; ToDictionary throws if two distinct live
            // objects share an identity.
            _entities = live.ToDictionary(Id);
            // Owned collections now hold exactly the live entities of their type.
            Refresh(live);
        }

        /// <summary>
        /// Adds <paramref name="entity"/> and, recursively, what its compositions hold to
        /// <paramref name="live"/>, pointing the master reference of each held entity at its owner.
        /// </summary>
        void Visit(object entity, List<object> live)
        {
            // Entities already reached are skipped, so shared or cyclic compositions are visited
            // once.
            if (live.Contains(entity))
            {
                return;
            }

            live.Add(entity);
            foreach (var composition in Properties(entity.GetType()).Where(p => p.IsDefined(typeof(CompositionAttribute))))
            {
                var value = composition.GetValue(entity);
                // A composition may hold a list, a single entity or null; each becomes a sequence
                // of zero or more children.
                foreach (var child in value as IEnumerable<object> ?? (value == null ? new object[0] : new[] { value }))
                {
                    // Every master reference on the child whose type accepts the owner is set, so
                    // back-links stay right without the caller setting them.
                    foreach (var masterRef in Properties(child.GetType()).Where(p => p.IsDefined(typeof(MasterRefAttribute)) && p.PropertyType.IsInstanceOfType(entity)))
                    {
                        masterRef.SetValue(child, entity);
                    }

                    Visit(child, live);
                }
            }
        }

        XElement Save(object entity)
        {
            // Only entities held directly in a root collection get the "in" attribute; owned ones
            // are found again through their owner.
            var root = _roots.FirstOrDefault(c => Collection(c).Contains(entity));
            var element = new XElement(entity.GetType().Name, new XAttribute("id", Id(entity)), root == null ? null : new XAttribute("in", root.Name));
            foreach (var property in Properties(entity.GetType()))
            {
                var value = property.GetValue(entity);
                // Lists become space-separated identities and entity references one identity;
                // other values are written as their XML text, and null properties leave no
                // element, which Apply reads back as null.
                if (value != null && IsList(property.PropertyType))
                {
                    value = string.Join(" ", ((IEnumerable<object>)value).Select(Id));
                }
                else if (value != null && IsEntity(value.GetType()))
                {
                    value = Id(value);
                }

                if (value != null)
                {
                    element.Add(new XElement(property.Name, value));
                }
            }

            return element;
        }

        /// <summary>
        /// Sets every entity and collection to the state that <paramref name="store"/> holds, in place:
        /// entities that are already known are changed, not replaced.
        /// </summary>
        void Apply(XElement store)
        {
            // All entities are found or created before any property is set, so references resolve
            // whatever the element order.
            var entities = store.Elements().Select(Find).ToList();
            foreach (var element in store.Elements())
            {
                var entity = Find(element);
                foreach (var property in Properties(entity.GetType()))
                {
                    var value = element.Element(property.Name);
                    if (value != null && IsList(property.PropertyType))
                    {
                        // The existing list is kept and changed in place, so anyone holding it
                        // keeps a live view.
                        var list = (IList)property.GetValue(entity) ?? NewList(property.PropertyType);
                        property.SetValue(entity, list);
                        // Identities resolve through _entities, which the first pass filled for
                        // every element in the document.
                        Restore(list, value.Value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(id => _entities[Guid.Parse(id)]).ToList());
                    }
                    else
                    {
                        // A missing element sets the property to null, which also clears values
                        // set since the commit.
                        property.SetValue(entity, value == null ? null : Read(property.PropertyType, value));
                    }
                }
            }

            foreach (var root in _roots)
            {
                // Each root collection gets back the entities stored with its name, in document
                // order, which is their committed order.
                Restore(Collection(root), store.Elements().Where(e => (string)e.Attribute("in") == root.Name).Select(Find).ToList());
            }

            Refresh(entities);
        }

        /// <summary>
        /// Gets the known entity that <paramref name="element"/> stores, creating it when it is new.
        /// </summary>
        object Find(XElement element)
        {
            var id = Guid.Parse((string)element.Attribute("id"));
            object entity;
            if (!_entities.TryGetValue(id, out entity))
            {
                // The second argument allows a non-public parameterless constructor; the identity
                // field is then set directly.
                entity = Activator.CreateInstance(_types[element.Name.LocalName], true);
                IdentityField(entity.GetType()).SetValue(entity, id);
                _entities[id] = entity;
            }

            return entity;
        }

        object Read(Type type, XElement value)
        {
            // Entity references are stored as an identity and resolved through the map, so they
            // must point at an entity of the same document.
            if (IsEntity(type))
            {
                return _entities[Guid.Parse(value.Value)];
            }

            if (type == typeof(bool))
            {
                return (bool)value;
            }

            if (type == typeof(DateTime))
            {
                return (DateTime)value;
            }

            // Every other type is read as its raw text.
            return value.Value;
        }

        /// <summary>
        /// Makes the collections that are no roots hold exactly the entities of <paramref name="live"/> of their type.
        /// </summary>
        void Refresh(List<object> live)
        {
            foreach (var collection in _collections.Except(_roots))
            {
                Restore(Collection(collection), live.Where(ElementType(collection.PropertyType).IsInstanceOfType).ToList());
            }
        }

        /// <summary>
        /// Changes <paramref name="list"/> in place, inserting and removing only where it differs from <paramref name="items"/>.
        /// </summary>
        static void Restore(IList list, List<object> items)
        {
            // Example: list [A, B, C] and items [C, A]: at i = 0, C is found at 2, removed and
            // inserted at 0, giving [C, A, B]; at i = 1, A is already at 1; the while loop then
            // trims to [C, A].
            for (var i = 0; i < items.Count; i++)
            {
                var at = list.IndexOf(items[i]);
                if (at != i)
                {
                    if (at >= 0)
                    {
                        list.RemoveAt(at);
                    }

                    list.Insert(i, items[i]);
                }
            }

            while (list.Count > items.Count)
            {
                list.RemoveAt(list.Count - 1);
            }
        }

        IList Collection(PropertyInfo collection)
        {
            return (IList)collection.GetValue(ApplicationContext);
        }

        static IEnumerable<PropertyInfo> Properties(Type type)
        {
            // Only properties with a setter of any visibility count, so read-only properties are
            // neither saved nor restored.
            return type.GetProperties(Members).Where(p => p.GetSetMethod(true) != null);
        }

        static FieldInfo IdentityField(Type type)
        {
            // The identity lives in the field that IdentityAttribute on the type names.
            return type.GetField(type.GetCustomAttribute<IdentityAttribute>().FieldName, Members);
        }

        static Guid Id(object entity)
        {
            return (Guid)IdentityField(entity.GetType()).GetValue(entity);
        }

        static string Describe(object entity)
        {
            return entity.GetType().Name + " " + Id(entity);
        }

        static bool IsEntity(Type type)
        {
            return type.IsDefined(typeof(IdentityAttribute));
        }

        static bool IsList(Type type)
        {
            // Only the exact declared type IList<T> counts; List<T> or IEnumerable<T> are treated
            // as plain values.
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IList<>);
        }

        static Type ElementType(Type type)
        {
            // For a generic type the first argument is the element type; other types are returned
            // unchanged.
            return type.IsGenericType ? type.GetGenericArguments()[0] : type;
        }

        static IList NewList(Type type)
        {
            return (IList)Activator.CreateInstance(typeof(ObservableCollection<>).MakeGenericType(ElementType(type)));
        }
    }
}
