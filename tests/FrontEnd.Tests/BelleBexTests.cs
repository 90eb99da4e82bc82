/*
 * Integration tests run UserMethods' parameter and translation calls against a live Firebird
 * database and check the returned strings. A missing row reads back as an empty string, and an
 * insert or update returns the value that was stored. xUnit builds a new instance for every test.
 * So the constructor's connection check runs before each test, and Dispose then deletes that
 * test's rows from both parameter tables.
 */
using System;
using BelleBex.CustomClasses;
using FirebirdSql.Data.FirebirdClient;
using Xunit;

namespace FrontEnd.Tests
{
    // BelleBex: UserMethods' Firebird calls against the local database that .ci/run makes from 003_BelleBex/schema.sql.
    // Each test writes its own parameter name, whose rows are deleted when it ends, also when an assert fails.
    public class BelleBexTests : IDisposable
    {
        private const string Conn = "DataSource=localhost;Database=/var/lib/firebird/3.0/data/bellebex.fdb;User=BELLEBEX;Password=bellebex;Charset=UTF8";

        // A database error would open UserMethods' error dialogs and wait there: fail at once when the database can't be reached.
        public BelleBexTests()
        {
            using (FbConnection connection = new FbConnection(Conn))
                connection.Open();
        }

        /// <summary>
        /// "TEST" plus the first 10 hex digits of a GUID gives a 14-character name. A fresh
        /// instance per test means each test writes under its own name.
        /// </summary>
        private readonly string name = "TEST" + Guid.NewGuid().ToString("N").Substring(0, 10);

        public void Dispose()
        {
            using (FbConnection connection = new FbConnection(Conn))
            {
                connection.Open();
                // Only these two fixed table names are joined into the SQL text, and the name is
                // bound as a parameter. Rows for the same name in other tables are left in place.
                foreach (string table in new[] { "EXAMPARAMETERS", "GLOBALPARAMETERS" })
                    using (FbCommand command = new FbCommand("DELETE FROM " + table + " WHERE NAME = @name", connection))
                    {
                        command.Parameters.AddWithValue("@name", name);
                        command.ExecuteNonQuery();
                    }
            }
        }

        [Fact]
        public void ExamParameter_InsertThenUpdate_ReadsBack()
        {
            // The first read, before any insert, gives "". The second insert under the same name
            // and user 7 returns "13", and the read confirms that 13 replaced 12.5.
            Assert.Equal("", UserMethods.SingleExamParameter(name, 7, Conn));
            Assert.Equal("12.5", UserMethods.InsertExamParameter(name, "12.5", 7, Conn));
            Assert.Equal("13", UserMethods.InsertExamParameter(name, "13", 7, Conn));
            Assert.Equal("13", UserMethods.SingleExamParameter(name, 7, Conn));
            // Kept per user.
            Assert.Equal("", UserMethods.SingleExamParameter(name, 8, Conn));
        }

        [Fact]
        public void GlobalParameter_InsertUpdateAndRead()
        {
            Assert.Equal("", UserMethods.SingleGlobalExamParameter(name, "PRAC1", Conn));
            // The global parameter is keyed by name and "PRAC1". The insert returns the value it
            // stored, and the later insert on an existing row returns its new value.
            Assert.Equal("A4", UserMethods.InsertExamGlobalParameter(name, "A4", "PRAC1", Conn));
            UserMethods.UpdateGlobalExamParameter(name, "A3", "PRAC1", Conn);
            Assert.Equal("A3", UserMethods.SingleGlobalExamParameter(name, "PRAC1", Conn));
            // An existing row is updated, not inserted again
            Assert.Equal("Paysage", UserMethods.InsertExamGlobalParameter(name, "Paysage", "PRAC1", Conn));
        }

        [Fact]
        public void UpdateGlobalExamParameter_WithoutRow_InsertsNothing()
        {
            // Updating when no row exists leaves the table without one, so the read that follows
            // still gives "".
            UserMethods.UpdateGlobalExamParameter(name, "A3", "PRAC1", Conn);
            Assert.Equal("", UserMethods.SingleGlobalExamParameter(name, "PRAC1", Conn));
        }

        /// <summary>
        /// Each case passes "ancien" as the old value. For de-DE the expected result is that same
        /// value, so a language with no stored translation falls back to what was passed in.
        /// </summary>
        [Theory]
        [InlineData("miFile", "fr-FR", "Fichier")]
        [InlineData("miFile", "en-GB", "File")]
        [InlineData("miFile", "cs-CZ", "Soubor")]
        [InlineData("miFile", "es-ES", "Archivo")]
        [InlineData("miFile", "de-DE", "ancien")]
        public void FindTranslation_ByLanguage(string code, string language, string expected)
        {
            Assert.Equal(expected, UserMethods.FindTranslation(code, "ancien", Conn, language));
        }

        [Fact]
        public void FindTranslation_UnknownCode_KeepsOldValue()
        {
            Assert.Equal("Quitter", UserMethods.FindTranslation("miNothing", "Quitter", Conn, "en-GB"));
        }
    }
}
