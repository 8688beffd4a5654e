/*
 * Gives configuration entities an integer id read from the JSON id key and builds id-keyed lookups
 * over a JSON array. The container's constructor calls the derived CreateEntity on each element,
 * stores the result by Id, and tracks the smallest id for FirstEntity; GetById, Count and
 * enumeration then read only that dictionary.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using SimpleJSON;

namespace DrasaRa.Bathyscapher.Model.Core.Configuration
{
    public abstract class BaseEntity : IBaseEntity
    {
        public int Id { get; private set; }
        
        protected BaseEntity(JSONNode node)
        {
            Id = node["id"].AsInt;
        }
    }

    public abstract class EntitiesContainer<T> : IEnumerable<T> where T : IBaseEntity
    {
        [NotNull] private Dictionary<int, IBaseEntity> entities = new Dictionary<int, IBaseEntity>();

        [NotNull]
        protected abstract T CreateEntity(JSONNode node);

        private IBaseEntity first;

        /// <summary>
        /// CreateEntity is called from this base constructor, so it runs before a derived
        /// container's own constructor body. Ids 5, 2, 9 leave first at id 2, and a repeated id
        /// replaces the earlier dictionary entry.
        /// </summary>
        public EntitiesContainer(JSONNode node)
        {
            for (var i = 0; i < node.AsArray.Count; i++)
            {
                var entity = CreateEntity(node[i]);
                entities[entity.Id] = entity as IBaseEntity;
                
                if (first == null || first.Id > entity.Id)
                {
                    first = entity as IBaseEntity;
                }
            }
        }

        public int Count => entities?.Values.Count ?? 0;
        
        public T FirstEntity => (T) first;

        public T GetById(int id)
        {
            // A missing id leaves val null, and that null is cast to T.
            entities.TryGetValue(id, out var val);
            return (T) val;
        }

        public IEnumerator<T> GetEnumerator()
        {
            // Order follows the dictionary, not id order.
            foreach (var v in entities)
            {
                yield return (T) v.Value;
            } 
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return (System.Collections.IEnumerator) GetEnumerator();
        }
    }
}
