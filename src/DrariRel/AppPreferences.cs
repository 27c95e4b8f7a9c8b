/*
 * Saves the interface language as JSON and reads it back; Load swallows every error and falls back
 * to English, and Save writes through a side file.
 */
using System;
using System.IO;
using System.Text;

namespace DrariRel
{
    public sealed class AppPreferences
    {
        public string Language { get; set; }

        public AppPreferences() { Language = "en"; }

        public static AppPreferences Load(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    AppPreferences loaded = Json.Serializer().Deserialize<AppPreferences>(File.ReadAllText(path));
                    // Anything but "ar", null included, becomes "en", the same two values
                    // UiText.SetLanguage allows.
                    if (loaded != null) { loaded.Language = loaded.Language == "ar" ? "ar" : "en"; return loaded; }
                }
            }
            catch { }
            return new AppPreferences();
        }

        public void Save(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // Writing path.tmp first and only then replacing or moving it means the target is
            // touched only once the new content is fully written.
            File.WriteAllText(path + ".tmp", Json.Serializer().Serialize(this), new UTF8Encoding(false));
            if (File.Exists(path)) File.Replace(path + ".tmp", path, null);
            else File.Move(path + ".tmp", path);
        }
    }
}
