/*
 * Loads and saves the user's CdgSettings as XML in the same per-user folder that LicenseManager
 * uses, and returns a default instance whenever the file is missing or cannot be read.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using CdgCreator.Models;

namespace CdgCreator.Helpers
{
    public static class SettingsManager
    {
        private static string AppDataFolder =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MivinixCDGCreator");

        private static string SettingsFilePath => Path.Combine(AppDataFolder, "settings.xml");

        public static CdgSettings LoadSettings()
        {
            try
            {
                if (File.Exists(SettingsFilePath))
                {
                    var serializer = new XmlSerializer(typeof(CdgSettings));
                    using (var stream = new FileStream(SettingsFilePath, FileMode.Open))
                    {
                        // A zero is taken to mean the element was absent from an older file, so a
                        // value of 0 saved on purpose for any of these three comes back as the
                        // default on the next load.
                        var settings = (CdgSettings)serializer.Deserialize(stream);

                        // Migration: set defaults for new properties added in later versions
                        if (settings.HighlightAdvanceMs == 0) settings.HighlightAdvanceMs = 300;
                        if (settings.PreDisplayMs == 0) settings.PreDisplayMs = 1500;
                        if (settings.SweepSpeed == 0) settings.SweepSpeed = 150;

                        return settings ?? new CdgSettings();
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors only reach the console; the caller still gets a usable settings object
                // from the final return.
                Console.WriteLine($"Errore nel caricamento delle impostazioni: {ex.Message}");
            }
            return new CdgSettings();
        }

        public static void SaveSettings(CdgSettings settings)
        {
            try
            {
                // The folder is created first because FileStream does not create missing
                // directories.
                if (!Directory.Exists(AppDataFolder))
                {
                    Directory.CreateDirectory(AppDataFolder);
                }

                var serializer = new XmlSerializer(typeof(CdgSettings));
                // FileMode.Create replaces any existing file with the newly serialized content.
                using (var stream = new FileStream(SettingsFilePath, FileMode.Create))
                {
                    serializer.Serialize(stream, settings);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Errore nel salvataggio delle impostazioni: {ex.Message}");
            }
        }
    }
}
