// Stand-in for Mono.Android's content classes: Context, Intent, ClipData, the content resolver
// over the phone's media store, cursors, content URIs and the providers' contracts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content.PM;
using Android.Content.Res;
using Android.Database;
using Android.Locations;
using Android.OS;
using AndroidStub;

namespace Android.Content
{
    public abstract class Context
    {
        public const string LocationService = "location";

        public Context ApplicationContext => Android.App.Application.Context;

        public ContentResolver ContentResolver { get; } = new ContentResolver();

        /// <summary>
        /// Only the location name gives a service and every other name gives null here, unlike
        /// Android, which serves many more names.
        /// </summary>
        public object GetSystemService(string name) => name == LocationService ? new LocationManager() : null;

        public Permission CheckSelfPermission(string permission) =>
            World.Granted.Contains(permission) ? Permission.Granted : Permission.Denied;

        public virtual void StartActivity(Intent intent) => World.StartActivity(World.Activity, intent, -1);
    }

    public class Intent
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";

        public Intent() { }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public string Type { get; set; }
        public ClipData ClipData { get; set; }

        /// <summary>For a chooser: the intent it offers to the user, and its title.</summary>
        public Intent Target { get; private set; }
        public string Title { get; private set; }

        public Intent SetType(string type)
        {
            Type = type;
            return this;
        }

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public static Intent CreateChooser(Intent target, string title) =>
            new Intent(ActionChooser) { Target = target, Title = title };
    }

    public class ClipData
    {
        readonly List<Item> items;

        public ClipData(IEnumerable<Android.Net.Uri> uris)
        {
            items = uris.Select(uri => new Item(uri)).ToList();
        }

        public int ItemCount => items.Count;

        public Item GetItemAt(int index) => items[index];

        public class Item
        {
            public Item(Android.Net.Uri uri)
            {
                Uri = uri;
            }

            public Android.Net.Uri Uri { get; }
        }
    }

    /// <summary>Serves content URIs from the phone's media store and Downloads, and plain file URIs.</summary>
    public class ContentResolver
    {
        internal const string Downloads = "com.android.providers.downloads.documents";

        static readonly string[] MediaColumns = { "_id", "_data", "mime_type", "_display_name" };

        /// <summary>
        /// Only a selection of "_id=?" is read; any other selection is ignored and the id comes
        /// from the URI's last segment. sortOrder is ignored, and at most one row comes back. A
        /// projection naming an unknown column gets null cells here, where Android's media provider
        /// throws.
        /// </summary>
        public ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            int id = MediaId(uri, selection, selectionArgs);
            var columns = projection ?? MediaColumns;
            var rows = new List<string[]>();
            if (id > 0 && id <= World.Media.Count)
            {
                string file = World.Media[id - 1];
                var values = new Dictionary<string, string>
                {
                    { "_id", id.ToString() }, { "_data", file }, { "mime_type", MimeType(file) }, { "_display_name", Path.GetFileName(file) },
                };
                rows.Add(columns.Select(c => values.TryGetValue(c, out var v) ? v : null).ToArray());
            }
            return new ListCursor(columns, rows);
        }

        public Stream OpenInputStream(Android.Net.Uri uri) => File.OpenRead(FileOf(uri));

        public string[] GetStreamTypes(Android.Net.Uri uri, string mimeTypeFilter)
        {
            string type = MimeType(FileOf(uri));
            string prefix = mimeTypeFilter.TrimEnd('*');
            return type.StartsWith(prefix) ? new[] { type } : null;
        }

        /// <summary>
        /// The mimeType and opts are ignored and the file opens as stored, whereas Android fails
        /// when the provider cannot supply the requested type.
        /// </summary>
        public AssetFileDescriptor OpenTypedAssetFileDescriptor(Android.Net.Uri uri, string mimeType, Bundle opts) =>
            new AssetFileDescriptor(FileOf(uri));

        static int MediaId(Android.Net.Uri uri, string selection, string[] selectionArgs)
        {
            if (uri.Scheme != "content" || (uri.Authority != "media" && uri.Authority != Downloads))
            {
                return 0;
            }
            string id = selection == "_id=?" ? selectionArgs[0] : uri.LastPathSegment;
            return int.TryParse(id, out int n) ? n : 0;
        }

        static string FileOf(Android.Net.Uri uri)
        {
            if (uri.Scheme == "file")
            {
                return uri.Path;
            }
            int id = MediaId(uri, null, null);
            if (id <= 0 || id > World.Media.Count)
            {
                throw new FileNotFoundException("No content provider: " + uri);
            }
            return World.Media[id - 1];
        }

        /// <summary>
        /// The type comes from the extension alone: .png gives image/png and any other file gives
        /// image/jpeg, where Android reads the type the media store holds.
        /// </summary>
        static string MimeType(string file) =>
            Path.GetExtension(file).ToLowerInvariant() == ".png" ? "image/png" : "image/jpeg";
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }

    public enum ScreenOrientation
    {
        Portrait = 1,
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400,
    }
}

namespace Android.Content.Res
{
    public class AssetFileDescriptor
    {
        readonly string file;

        internal AssetFileDescriptor(string file)
        {
            this.file = file;
        }

        public Stream CreateInputStream() => File.OpenRead(file);
    }
}

namespace Android.Database
{
    public interface ICursor
    {
        bool MoveToFirst();
        bool MoveToNext();
        int GetColumnIndexOrThrow(string columnName);
        string GetString(int columnIndex);
        void Close();
    }

    sealed class ListCursor : ICursor
    {
        readonly string[] columns;
        readonly List<string[]> rows;
        int position = -1;

        public ListCursor(string[] columns, List<string[]> rows)
        {
            this.columns = columns;
            this.rows = rows;
        }

        public bool MoveToFirst() => (position = 0) < rows.Count;

        public bool MoveToNext() => ++position < rows.Count;

        public int GetColumnIndexOrThrow(string columnName)
        {
            int index = Array.IndexOf(columns, columnName);
            if (index < 0)
            {
                throw new ArgumentException("column '" + columnName + "' does not exist");
            }
            return index;
        }

        /// <summary>
        /// Reading before MoveToFirst or past the last row throws the list's
        /// ArgumentOutOfRangeException, where Android throws CursorIndexOutOfBoundsException.
        /// </summary>
        public string GetString(int columnIndex) => rows[position][columnIndex];

        /// <summary>
        /// Close does nothing, so the cursor stays readable afterwards, unlike Android, where a
        /// closed cursor can no longer be read.
        /// </summary>
        public void Close() { }
    }
}

namespace Android.Net
{
    /// <summary>A URI kept as written, read as Android reads a hierarchical one.</summary>
    public sealed class Uri
    {
        readonly string text;

        Uri(string text)
        {
            this.text = text;
        }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public string Scheme
        {
            get
            {
                int colon = text.IndexOf(':');
                return colon > 0 ? text.Substring(0, colon) : null;
            }
        }

        string AfterScheme => Scheme == null ? text : text.Substring(Scheme.Length + 1);

        public string Authority
        {
            get
            {
                if (!AfterScheme.StartsWith("//"))
                {
                    return null;
                }
                string rest = AfterScheme.Substring(2);
                int end = rest.IndexOfAny(new[] { '/', '?', '#' });
                return end < 0 ? rest : rest.Substring(0, end);
            }
        }

        public string Path
        {
            get
            {
                string rest = AfterScheme.StartsWith("//") ? AfterScheme.Substring(2 + (Authority ?? "").Length) : AfterScheme;
                int end = rest.IndexOfAny(new[] { '?', '#' });
                return System.Uri.UnescapeDataString(end < 0 ? rest : rest.Substring(0, end));
            }
        }

        public string LastPathSegment => Path.Split('/', StringSplitOptions.RemoveEmptyEntries).LastOrDefault();

        public override string ToString() => text;
    }
}

namespace Android.Provider
{
    public static class DocumentsContract
    {
        /// <summary>
        /// The context and the authority are ignored and tree URIs are not recognised, whereas
        /// Android also requires the authority to belong to a documents provider and accepts
        /// tree/.../document/... paths.
        /// </summary>
        public static bool IsDocumentUri(Android.Content.Context context, Android.Net.Uri uri)
        {
            var segments = (uri.Path ?? "").Split('/', StringSplitOptions.RemoveEmptyEntries);
            return uri.Scheme == "content" && segments.Length == 2 && segments[0] == "document";
        }

        public static string GetDocumentId(Android.Net.Uri uri)
        {
            if (!IsDocumentUri(null, uri))
            {
                throw new ArgumentException("Invalid URI: " + uri);
            }
            return uri.LastPathSegment;
        }
    }

    public static class MediaStore
    {
        public static class Files
        {
            public static Android.Net.Uri GetContentUri(string volumeName) =>
                Android.Net.Uri.Parse("content://media/" + volumeName + "/file");
        }

        public static class MediaColumns
        {
            public const string MimeType = "mime_type";
        }
    }

    public static class Settings
    {
        public const string ActionLocationSourceSettings = "android.settings.LOCATION_SOURCE_SETTINGS";
    }
}
