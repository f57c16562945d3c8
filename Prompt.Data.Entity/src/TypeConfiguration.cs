/*
 * Builds a fluent mapping for an entity type. Each property call takes the property from a lambda,
 * compiles a getter and setter for it, wraps the setter so that raw database values such as DBNull
 * or integer flags fit the property's type, and adds a MemberConfiguration to configurations.
 * Every method except HasForeignKey returns the same instance so that calls can be chained, for
 * example new TypeConfiguration<Person>().ToTable("People").PrimaryKey(x => x.Id).Property(x =>
 * x.Name, 50).
 */
using System;
using System.Linq.Expressions;
using System.Reflection;
using Prompt.Framework.Converter;

namespace Prompt.Data.Entity
{
    public class TypeConfiguration<TEntity> : Configuration
        where TEntity : class
    {
        public TypeConfiguration()
            : base(typeof(TEntity))
        { }

        public TypeConfiguration<TEntity> ToTable(string tableName)
        {
            // When ToTable is called more than once, the last call wins.
            this.tableName = tableName;
            return this;
        }

        public TypeConfiguration<TEntity> Property(Expression<Func<TEntity, string>> stringPropertyExpression, int length = 255)
        {
            if (stringPropertyExpression == null) throw new ArgumentNullException("stringPropertyExpression");
            // The lambda must be a direct property access such as x => x.Name; otherwise Body is
            // not a MemberExpression and the lookup fails.
            PropertyInfo property = (stringPropertyExpression.Body as MemberExpression).Member as PropertyInfo;
            // The getter and setter are built from the PropertyInfo by ExpressionFactory, in the
            // same way ColumnMapping builds its delegates.
            var getter = ExpressionFactory.CreatePropertyGetter(property);
            var setter = ExpressionFactory.CreatePropertySetter(property);

            // DBNull is turned into null so that a database NULL clears the string; any other
            // value is set as it is.
            var customSetter = new PropertySetter((s, v) =>
            {
                if (v == DBNull.Value) v = null;
                setter(s, v);
            });

            // The length, 255 unless one is given, is stored with the mapping.
            var memberConfiguration = new MemberConfiguration(getter, customSetter, property, length);

            configurations.Add(memberConfiguration);
            return this;
        }

        /// <summary>
        /// Registers the property as the entity key; T must be a value type, so a string key cannot
        /// be declared through this method.
        /// </summary>
        public TypeConfiguration<TEntity> PrimaryKey<T>(Expression<Func<TEntity, T>> propertyExpression)
            where T : struct
        {
            if (propertyExpression == null) throw new ArgumentNullException("propertyExpression");
            PropertyInfo property = (propertyExpression.Body as MemberExpression).Member as PropertyInfo;

            var getter = ExpressionFactory.CreatePropertyGetter(property);
            var setter = ExpressionFactory.CreatePropertySetter(property);
            // Null and DBNull leave the key untouched; any other value is passed through
            // ConvertTo<T> before it is set.
            var customSetter = new PropertySetter((s, v) =>
            {
                if (v != null && v != DBNull.Value) setter(s, v.ConvertTo<T>());
            });

            // Only this method marks the member as a primary key.
            var memberConfiguration = new MemberConfiguration(getter, customSetter, property, isPrimaryKey: true);

            configurations.Add(memberConfiguration);
            return this;
        }

        /// <summary>
        /// Maps a non-nullable value-type property such as int or decimal.
        /// </summary>
        public TypeConfiguration<TEntity> Property<T>(Expression<Func<TEntity, T>> propertyExpression)
            where T : struct
        {
            if (propertyExpression == null) throw new ArgumentNullException("propertyExpression");
            PropertyInfo property = (propertyExpression.Body as MemberExpression).Member as PropertyInfo;

            var getter = ExpressionFactory.CreatePropertyGetter(property);
            var setter = ExpressionFactory.CreatePropertySetter(property);

            // Follows the same rule as PrimaryKey: null and DBNull leave the property at its
            // current value, and anything else goes through ConvertTo<T>.
            var customSetter = new PropertySetter((s, v) =>
            {
                if (v != null && v != DBNull.Value) setter(s, v.ConvertTo<T>());
            });

            var memberConfiguration = new MemberConfiguration(getter, customSetter, property);

            configurations.Add(memberConfiguration);
            return this;
        }

        /// <summary>
        /// Maps a nullable value-type property; T is the underlying type, so the converted value is
        /// a T that the nullable property accepts.
        /// </summary>
        public TypeConfiguration<TEntity> Property<T>(Expression<Func<TEntity, T?>> propertyExpression)
            where T : struct
        {
            if (propertyExpression == null) throw new ArgumentNullException("propertyExpression");
            PropertyInfo property = (propertyExpression.Body as MemberExpression).Member as PropertyInfo;

            var getter = ExpressionFactory.CreatePropertyGetter(property);
            var setter = ExpressionFactory.CreatePropertySetter(property);

            // Trace: a value such as 3 goes through ConvertTo<T>, null is passed on and clears the
            // property, and DBNull fails both tests and leaves the property unchanged.
            var customSetter = new PropertySetter((s, v) =>
            {
                if (v != null && v != DBNull.Value) setter(s, v.ConvertTo<T>());
                else if (v != DBNull.Value) setter(s, v);
            });

            var memberConfiguration = new MemberConfiguration(getter, customSetter, property);

            configurations.Add(memberConfiguration);
            return this;
        }

        public TypeConfiguration<TEntity> Property(Expression<Func<TEntity, DateTime>> dateTimePropertyExpression)
        {
            if (dateTimePropertyExpression == null) throw new ArgumentNullException("dateTimePropertyExpression");

            PropertyInfo property = (dateTimePropertyExpression.Body as MemberExpression).Member as PropertyInfo;
            var getter = ExpressionFactory.CreatePropertyGetter(property);
            var setter = ExpressionFactory.CreatePropertySetter(property);

            // Null and DBNull leave the property unchanged; any other value, such as a DateTime or
            // a date string, goes through Convert.ToDateTime.
            var customSetter = new PropertySetter((s, v) =>
            {
                if (v != null && v != DBNull.Value)
                {
                    // Convert.ToDateTime throws for a value it cannot read as a date, such as a
                    // string that is not a date.
                    setter(s, Convert.ToDateTime(v));
                }
            });

            var memberConfiguration = new MemberConfiguration(getter, customSetter, property);
            configurations.Add(memberConfiguration);

            return this;
        }

        public TypeConfiguration<TEntity> Property(Expression<Func<TEntity, DateTime?>> dateTimePropertyExpression)
        {
            if (dateTimePropertyExpression == null) throw new ArgumentNullException("dateTimePropertyExpression");

            PropertyInfo property = (dateTimePropertyExpression.Body as MemberExpression).Member as PropertyInfo;
            var getter = ExpressionFactory.CreatePropertyGetter(property);
            var setter = ExpressionFactory.CreatePropertySetter(property);

            // Unlike the non-nullable overload, both null and DBNull set the property to null
            // here.
            var customSetter = new PropertySetter((s, v) =>
            {
                if (v != null && v != DBNull.Value)
                {
                    setter(s, Convert.ToDateTime(v));
                }
                else setter(s, null);
            });

            var memberConfiguration = new MemberConfiguration(getter, customSetter, property);
            configurations.Add(memberConfiguration);

            return this;
        }

        /// <summary>
        /// Maps a bool property that the database may store as an integer flag.
        /// </summary>
        public TypeConfiguration<TEntity> Property(Expression<Func<TEntity, bool>> boolPropertyExpression)
        {
            if (boolPropertyExpression == null) throw new ArgumentNullException("boolPropertyExpression");

            PropertyInfo property = (boolPropertyExpression.Body as MemberExpression).Member as PropertyInfo;
            var getter = ExpressionFactory.CreatePropertyGetter(property);
            var setter = ExpressionFactory.CreatePropertySetter(property);

            // Integer columns (int, long or short) map to true only when the value is exactly 1;
            // for example 2 or -1 become false. Other non-DBNull values are passed to the setter
            // as they are.
            var customSetter = new PropertySetter((s, v) =>
            {
                if (v is int || v is long || v is short)
                {
                    // Convert.ToInt64 brings all three integer widths to a single comparison with
                    // 1.
                    setter(s, Convert.ToInt64(v) == 1);
                }
                else if (v != DBNull.Value) 
                {
                    setter(s, v);
                }
            });

            var memberConfiguration = new MemberConfiguration(getter, customSetter, property);
            configurations.Add(memberConfiguration);

            return this;
        }

        public TypeConfiguration<TEntity> Property(Expression<Func<TEntity, bool?>> boolPropertyExpression)
        {
            if (boolPropertyExpression == null) throw new ArgumentNullException("boolPropertyExpression");

            var property = (boolPropertyExpression.Body as MemberExpression).Member as PropertyInfo;
            var getter = ExpressionFactory.CreatePropertyGetter(property);
            var setter = ExpressionFactory.CreatePropertySetter(property);

            // Accepts a bool, or an int, long or short where only 1 means true. Any other non-DBNull
            // value, including null, goes straight to the setter, and DBNull leaves the property
            // unchanged.
            var customSetter = new PropertySetter((s, v) =>
            {
                if (v is bool)
                {
                    setter(s, v);
                }
                else if (v != null && v is int)
                {
                    // The int case is tested before the long and short case, but both give the
                    // same result: true only for 1.
                    setter(s, (int)v == 1);
                }
                else if (v is long || v is short)
                {
                    setter(s, Convert.ToInt64(v) == 1);
                }
                else if (v != DBNull.Value)
                {
                    setter(s, v);
                }                
            });

            var memberConfiguration = new MemberConfiguration(getter, customSetter, property);
            configurations.Add(memberConfiguration);

            return this;
        }

        /// <summary>
        /// Returns the new foreign key builder instead of this, so the chain continues on that
        /// builder, which is already in foreignKeyBuilders when it is returned.
        /// </summary>
        public ForeignKeyConfigurationBuilder<TEntity> HasForeignKey<TForeignKey>(Expression<Func<TEntity, TForeignKey>> foreignKeyExpression)
            where TForeignKey : struct
        {
            if (foreignKeyExpression == null) throw new ArgumentNullException("foreignKeyExpression");

            PropertyInfo property = (foreignKeyExpression.Body as MemberExpression).Member as PropertyInfo;
            var foreignKeyBuilder = new ForeignKeyConfigurationBuilder<TEntity>(property);
            foreignKeyBuilders.Add(foreignKeyBuilder);

            return foreignKeyBuilder;
        }
    }
}
