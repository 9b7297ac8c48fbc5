/*
 * Maps query rows to objects. It builds one new T per row and copies each column into the public
 * instance property with the same name, ignoring case.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Reflection;

namespace DAO
{
    /// <summary>
    /// Preenche os objetos com as colunas de mesmo nome retornadas pelo comando
    /// </summary>
    static class Mapeador
    {
        public static List<T> Listar<T>(SqlCommand cmd, Dictionary<string, string> apelidos = null) where T : new()
        {
            List<T> lista = new List<T>();
            // The using block closes the reader before returning, so the connection is free for
            // its next command.
            using (SqlDataReader dr = cmd.ExecuteReader())
            {
                while (dr.Read())
                {
                    T item = new T();
                    for (int i = 0; i < dr.FieldCount; i++)
                    {
                        string nome = dr.GetName(i);
                        // apelidos renames a column before the lookup. For example, imendes_codigo
                        // is written to referencia.
                        if (apelidos != null && apelidos.ContainsKey(nome))
                        {
                            nome = apelidos[nome];
                        }
                        PropertyInfo prop = typeof(T).GetProperty(nome, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                        // A column with no matching property is skipped, and a NULL leaves the
                        // property at its default.
                        if (prop != null && !dr.IsDBNull(i))
                        {
                            // The value must be convertible to the property type by
                            // Convert.ChangeType, or the call throws.
                            prop.SetValue(item, Convert.ChangeType(dr.GetValue(i), prop.PropertyType));
                        }
                    }
                    lista.Add(item);
                }
            }
            return lista;
        }
    }
}
