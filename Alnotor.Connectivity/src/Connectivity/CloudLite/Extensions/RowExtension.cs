/*
 * Builds a list of new T objects from warehouse rows by reflection, copying into each public
 * property of T the row field with the same name.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Alnotor.Connectivity.CloudLite.Extensions
{
    public static class RowExtension
    {

        public static IEnumerable<T> CastRowCollectionToType<T>(this IEnumerable<Warehouse.Row> rows)
        {
            Type classType = typeof(T);

            var list = new List<T>();
            // A null sequence gives an empty list instead of throwing.
            if (rows is null)
            {
                return list;
            }

            foreach (var row in rows)
            {
                var t = Activator.CreateInstance(classType);

                PropertyInfo[] classProperties = classType.GetProperties();
                foreach(PropertyInfo pi in classProperties)
                {
                    if(pi.PropertyType.BaseType.FullName == "System.Enum")
                    {
                        // Enum properties are parsed from the field's text, which must name or
                        // number a member of that enum.
                        pi.SetValue(t, Enum.Parse(pi.PropertyType, row.GetField(pi.Name).ToString()));
                        continue;
                    }
                    
                    pi.SetValue(t, row.GetField(pi.Name));
                }

                list.Add((T)t);
            }


            return list;
        }
    }
}
