/*
 * Keeps an in-memory list of entities that are looked up by primary key. Callers pass a
 * PropertyGetter that reads the key from an entity. Each lookup scans the list in order and
 * compares the getter's boxed result with the given value using Equals. Boxed equality depends on
 * the exact type: a key read as int 5 matches int 5 but not long 5.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Prompt.Data.Entity {
	public class EntityCollection<TEntity> : IEnumerable<TEntity> where TEntity : class {
		/// <summary>
		/// The capacity of 100 only presizes the list; it can hold any number of entities.
		/// </summary>
		private readonly List<TEntity> _entityEntries = new List<TEntity>(capacity: 100);

		internal EntityCollection() {
		}

		public bool TryGetEntity(object primaryValue, PropertyGetter primaryGetter, out TEntity entity) {
			if (primaryValue == null) {
				throw new ArgumentNullException("primaryValue");
			}

			if (primaryGetter == null) {
				throw new ArgumentNullException("primaryGetter");
			}

			entity = _entityEntries.Find(obj => primaryGetter(obj).Equals(primaryValue));

			return entity != null;
		}

		public void AddOrUpdateEntity(object primaryValue, PropertyGetter primaryGetter, TEntity entity) {
			if (primaryValue == null) {
				throw new ArgumentNullException("primaryValue");
			}

			if (entity == null) {
				throw new ArgumentNullException("entity");
			}

			var foundEntry = _entityEntries.Find(obj => primaryGetter(obj).Equals(primaryValue));

			if (foundEntry != null) {
				// The replacement keeps the entity's position, so the enumeration order does not
				// change.
				_entityEntries[_entityEntries.IndexOf(foundEntry)] = entity;
			} else {
				_entityEntries.Add(entity);
			}
		}

		internal void RemoveEntity(object primaryValue, PropertyGetter primaryGetter) {
			// Every entry with a matching key is removed; finding no match is not an error.
			_entityEntries.RemoveAll(obj => primaryGetter(obj).Equals(primaryValue));
		}

		internal void LoadAllEntities(Table<TEntity> table) {
			if (table == null) {
				throw new ArgumentNullException("table");
			}

			// Clearing first makes the list an exact copy of the table's current contents.
			Clear();

			_entityEntries.AddRange(table.ToList());
		}

		public bool Exists(object primaryValue, PropertyGetter primaryGetter) {
			if (primaryValue == null) {
				throw new ArgumentNullException("primaryValue");
			}

			return _entityEntries.Exists(entity => primaryGetter(entity).Equals(primaryValue));
		}

		public void Clear() {
			_entityEntries.Clear();
		}

		IEnumerator<TEntity> IEnumerable<TEntity>.GetEnumerator() {
			return _entityEntries.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return _entityEntries.GetEnumerator();
		}
	}
}
