/*
 * Keeps a single Settings object for the whole program in a static property, filled once from
 * Settings.xml or with a new default Settings when that file does not exist. Callers change that
 * object in place, and OnExit serializes the same instance, replacing the whole file.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace BelleBex.CustomClasses
{
    //Réglages lus au premier usage et enregistrés par OnExit, en XML dans le dossier local de l'utilisateur
    public static class SettingsManager
    {
        private static readonly string FileName = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BelleBex", "Settings.xml");

        public static Settings ApplicationSettings { get; } = Load();

        private static Settings Load()
        {
            if (!File.Exists(FileName))
                return new Settings();
            using (FileStream stream = new FileStream(FileName, FileMode.Open, FileAccess.Read))
                return (Settings)new XmlSerializer(typeof(Settings)).Deserialize(stream);
        }

        public static void OnExit()
        {
            // Needed on the first save, when the BelleBex folder may not exist yet; the call does
            // nothing if the folder is already there.
            Directory.CreateDirectory(Path.GetDirectoryName(FileName));
            using (FileStream stream = new FileStream(FileName, FileMode.Create))
                new XmlSerializer(typeof(Settings)).Serialize(stream, ApplicationSettings);
        }
    }
}
