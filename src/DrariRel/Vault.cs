using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace DrariRel
{
    // The remembered sign-in, encrypted for the current Windows user. The same protected JSON file
    // format carries the user state and the download index.
    public static class Vault
    {
        public static void Save(string path, Account account) { Write(path, account); }

        // Null when nothing is remembered; a file from another user or a damaged one throws.
        public static Account Load(string path) { return File.Exists(path) ? Read<Account>(path) : null; }

        public static void Forget(string path) { if (File.Exists(path)) File.Delete(path); }

        internal static void Write(string path, object value)
        {
            byte[] data = Encoding.UTF8.GetBytes(Json.Serializer().Serialize(value)), protect = ProtectedData.Protect(data, null, DataProtectionScope.CurrentUser);
            Array.Clear(data, 0, data.Length); Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))); File.WriteAllBytes(path + ".tmp", protect);
            // Written beside the file and swapped in, so a failed write never leaves it truncated.
            if (File.Exists(path)) File.Replace(path + ".tmp", path, null); else File.Move(path + ".tmp", path);
        }

        internal static T Read<T>(string path)
        {
            byte[] data = ProtectedData.Unprotect(File.ReadAllBytes(path), null, DataProtectionScope.CurrentUser);
            try { return Json.Serializer().Deserialize<T>(Encoding.UTF8.GetString(data)); }
            finally { Array.Clear(data, 0, data.Length); }
        }
    }
}
