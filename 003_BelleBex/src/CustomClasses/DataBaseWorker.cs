/*
 * Reads the whole Firebird table LANGUE into CustomCaptions objects, one per CODE with its FR, EN,
 * CS and ES labels. Each call opens its own connection from the string given to the constructor
 * and closes it at the end of the using block, so no connection is kept between calls.
 */
using FirebirdSql.Data.FirebirdClient;
using System;
using System.Collections.Generic;

namespace BelleBex.CustomClasses
{
    //Lecture de la table langue (libellés des contrôles) dans la base Firebird
    public class DataBaseWorker
    {
        private readonly string ConnectionString;

        public DataBaseWorker(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public List<CustomCaptions> CustomCaptionsList()
        {
            List<CustomCaptions> captions = new List<CustomCaptions>();
            using (FbConnection connection = new FbConnection(ConnectionString))
            {
                FbCommand command = new FbCommand("SELECT CODE, FR, EN, CS, ES FROM LANGUE", connection);
                connection.Open();
                using (FbDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Convert.ToString turns a DBNull column into an empty string, so a
                        // missing label arrives as "" rather than null.
                        captions.Add(new CustomCaptions
                        {
                            Code = Convert.ToString(reader["CODE"]),
                            Fr = Convert.ToString(reader["FR"]),
                            En = Convert.ToString(reader["EN"]),
                            Cs = Convert.ToString(reader["CS"]),
                            Es = Convert.ToString(reader["ES"])
                        });
                    }
                }
            }
            // A table with no rows gives an empty list; errors from connecting or from the query
            // propagate to the caller.
            return captions;
        }
    }
}
