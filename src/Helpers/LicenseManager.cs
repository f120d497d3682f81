/*
 * Tracks whether the paid edition is unlocked and how many free saves have been used, keeping each
 * as a small text file in a per-user application-data folder. IsPro and SavesUsed read their file
 * only on first access and cache the result in static nullable fields, so changes made to the
 * files by other processes are not seen until restart. CanSave combines the two: a paid install
 * may always save, otherwise the used count must be below the free limit. Callers check CanSave
 * before saving and call IncrementSaveCount afterwards; ActivatePro writes the license file and
 * sets the cached flag at once.
 */
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;

namespace CdgCreator.Helpers
{
    /// <summary>
    /// Gestisce la licenza PRO e il quota di salvataggi
    /// </summary>
    public static class LicenseManager
    {
        /// <summary>
        /// Compared for equality both with the trimmed, upper-cased input in ActivatePro and with
        /// the decoded license file content in CheckProLicense.
        /// </summary>
        private const string UNLOCK_CODE = "UNLOCK-CODE-PLACEHOLDER";
        /// <summary>
        /// SavesRemaining clamps at zero, so a stored count above this limit gives 0 remaining
        /// rather than a negative number.
        /// </summary>
        private const int MAX_FREE_SAVES = 10;

        /// <summary>
        /// Null means not yet read from disk; filled by the IsPro getter, or set to true directly
        /// by ActivatePro.
        /// </summary>
        private static bool? _isPro = null;
        /// <summary>
        /// Null until first read; after that IncrementSaveCount updates this cache and the quota
        /// file together.
        /// </summary>
        private static int? _savesUsed = null;

        /// <summary>
        /// Cartella AppData per salvataggio dati
        /// </summary>
        private static string AppDataFolder =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MivinixCDGCreator");

        /// <summary>
        /// File di licenza
        /// </summary>
        private static string LicenseFilePath => Path.Combine(AppDataFolder, "license.dat");

        /// <summary>
        /// File quota salvataggi
        /// </summary>
        private static string SaveQuotaFilePath => Path.Combine(AppDataFolder, "save_quota.dat");

        /// <summary>
        /// Verifica se l'utente ha la licenza PRO
        /// </summary>
        public static bool IsPro
        {
            get
            {
                if (!_isPro.HasValue)
                {
                    _isPro = CheckProLicense();
                }
                return _isPro.Value;
            }
        }

        /// <summary>
        /// Numero di salvataggi utilizzati
        /// </summary>
        public static int SavesUsed
        {
            get
            {
                if (!_savesUsed.HasValue)
                {
                    _savesUsed = LoadSavesUsed();
                }
                return _savesUsed.Value;
            }
        }

        /// <summary>
        /// Numero di salvataggi rimanenti (FREE)
        /// </summary>
        public static int SavesRemaining => Math.Max(0, MAX_FREE_SAVES - SavesUsed);

        /// <summary>
        /// Quota massima gratuita
        /// </summary>
        public static int MaxFreeSaves => MAX_FREE_SAVES;

        /// <summary>
        /// Può salvare (PRO o ha ancora quota)
        /// </summary>
        public static bool CanSave => IsPro || SavesRemaining > 0;

        /// <summary>
        /// Runs once before any member is first used, so the folder normally exists before a quota
        /// or license file is written; a failure here is swallowed and later writes then fail
        /// inside their own catch blocks.
        /// </summary>
        static LicenseManager()
        {
            EnsureAppDataFolder();
        }

        /// <summary>
        /// Assicura che la cartella AppData exists
        /// </summary>
        private static void EnsureAppDataFolder()
        {
            try
            {
                if (!Directory.Exists(AppDataFolder))
                {
                    Directory.CreateDirectory(AppDataFolder);
                }
            }
            catch { }
        }

        /// <summary>
        /// Verifica se esiste il file di licenza PRO
        /// </summary>
        private static bool CheckProLicense()
        {
            try
            {
                // A missing or unreadable file yields false, and so does bad Base64, because
                // DecodeCode then returns an empty string that fails the comparison.
                if (File.Exists(LicenseFilePath))
                {
                    var encodedCode = File.ReadAllText(LicenseFilePath, Encoding.UTF8).Trim();
                    var decodedCode = DecodeCode(encodedCode);
                    return decodedCode == UNLOCK_CODE;
                }
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Carica il conteggio dei salvataggi usati
        /// </summary>
        private static int LoadSavesUsed()
        {
            try
            {
                if (File.Exists(SaveQuotaFilePath))
                {
                    var content = File.ReadAllText(SaveQuotaFilePath, Encoding.UTF8).Trim();
                    // Empty or non-numeric content counts as zero saves used.
                    if (int.TryParse(content, out int count))
                    {
                        return count;
                    }
                }
            }
            catch { }

            return 0;
        }

        /// <summary>
        /// Incrementa il contatore dei salvataggi
        /// </summary>
        public static void IncrementSaveCount()
        {
            if (IsPro) return; // PRO non ha limiti

            try
            {
                // Reading SavesUsed loads the file first if it is not yet cached, so a stored 3
                // becomes 4 both in memory and on disk. The cache is updated before the write, so
                // if the write throws, the count still rises for the rest of this session.
                _savesUsed = SavesUsed + 1;
                File.WriteAllText(SaveQuotaFilePath, _savesUsed.ToString(), Encoding.UTF8);
            }
            catch { }
        }

        /// <summary>
        /// Attiva la licenza PRO con il codice fornito
        /// </summary>
        public static bool ActivatePro(string code)
        {
            if (string.IsNullOrWhiteSpace(code))
                return false;

            // Normalizing lets input with surrounding spaces or lower-case letters match, and this
            // normalized form is what gets encoded and stored.
            code = code.Trim().ToUpper();

            if (code == UNLOCK_CODE)
            {
                try
                {
                    // Called again because the attempt in the static constructor may have failed
                    // without notice.
                    EnsureAppDataFolder();

                    // Codifica il codice prima di salvare
                    var encodedCode = EncodeCode(code);
                    File.WriteAllText(LicenseFilePath, encodedCode, Encoding.UTF8);

                    // Sets the cache so IsPro reports true immediately without re-reading the
                    // file.
                    _isPro = true;
                    return true;
                }
                catch { }
            }

            // Reached both for a wrong code and for a failed write, so the caller cannot tell
            // these two cases apart.
            return false;
        }

        /// <summary>
        /// Codifica un codice per offuscare il salvataggio
        /// </summary>
        private static string EncodeCode(string code)
        {
            // XOR with one fixed byte undoes itself, so DecodeCode runs the same loop after Base64
            // decoding to get the original text back.
            var bytes = Encoding.UTF8.GetBytes(code);
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = (byte)(bytes[i] ^ 0x5A); // XOR con 0x5A
            }
            return Convert.ToBase64String(bytes);
        }

        /// <summary>
        /// Decodifica un codice codificato
        /// </summary>
        private static string DecodeCode(string encoded)
        {
            try
            {
                // A Base64 format error lands in the catch and becomes an empty string instead of
                // an exception.
                var bytes = Convert.FromBase64String(encoded);
                for (int i = 0; i < bytes.Length; i++)
                {
                    bytes[i] = (byte)(bytes[i] ^ 0x5A); // XOR con 0x5A
                }
                return Encoding.UTF8.GetString(bytes);
            }
            catch
            {
                return "";
            }
        }
    }
}
