// Stands in for the CMS host's API (EPiServer.Core): content references and the content base types, in memory.
using System;

namespace EPiServer.Core
{
    /// <summary>
    /// Points at one content item: ID, version (WorkID, 0 = the published one) and provider
    /// (catalog content carries "CatalogContent"). Text form: "5", "5_3", "5__CatalogContent", "5_3_CatalogContent".
    /// </summary>
    public sealed class ContentReference : IEquatable<ContentReference>
    {
        public static readonly ContentReference EmptyReference = new(0);
        /// <summary>Parent of the sites' start pages; IDs below 10 are reserved for such fixed links.</summary>
        public static readonly ContentReference RootPage = new(1);
        /// <summary>Where deleted CMS content is moved to.</summary>
        public static readonly ContentReference WasteBasket = new(2);
        /// <summary>Root of the media and folders shared by every site (the global assets).</summary>
        public static readonly ContentReference GlobalBlockFolder = new(4);

        public ContentReference(int id, int workId = 0, string providerName = null)
        {
            ID = id;
            WorkID = workId;
            ProviderName = string.IsNullOrEmpty(providerName) ? null : providerName;
        }

        public ContentReference(int id, string providerName) : this(id, 0, providerName) { }

        public int ID { get; }
        public int WorkID { get; }
        public string ProviderName { get; }

        public static bool IsNullOrEmpty(ContentReference reference) => reference is null || reference.ID == 0;

        public ContentReference ToReferenceWithoutVersion() => WorkID == 0 ? this : new ContentReference(ID, 0, ProviderName);

        public bool CompareToIgnoreWorkID(ContentReference other) => other is not null && other.ID == ID && other.ProviderName == ProviderName;

        public override string ToString() =>
            ID + (WorkID != 0 || ProviderName != null ? "_" + (WorkID != 0 ? WorkID.ToString() : "") : "") + (ProviderName != null ? "_" + ProviderName : "");

        public static ContentReference Parse(string text) =>
            TryParse(text, out var reference) ? reference : throw new FormatException($"'{text}' is not a content reference.");

        public static bool TryParse(string text, out ContentReference reference)
        {
            reference = null;
            var parts = (text ?? "").Split('_', 3);
            int workId = 0;
            if (!int.TryParse(parts[0], out var id) || parts.Length > 1 && parts[1] != "" && !int.TryParse(parts[1], out workId))
                return false;
            reference = new ContentReference(id, workId, parts.Length > 2 ? parts[2] : null);
            return true;
        }

        public bool Equals(ContentReference other) => CompareToIgnoreWorkID(other) && other.WorkID == WorkID;
        public override bool Equals(object obj) => Equals(obj as ContentReference);
        public override int GetHashCode() => HashCode.Combine(ID, WorkID, ProviderName);
        public static bool operator ==(ContentReference a, ContentReference b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ContentReference a, ContentReference b) => !(a == b);
    }

    public interface IContent
    {
        ContentReference ContentLink { get; set; }
        ContentReference ParentLink { get; set; }
        string Name { get; set; }
        bool IsDeleted { get; set; }
    }

    /// <summary>Base of the stand-in's content classes; the store keeps and hands out copies made by CreateWritableClone.</summary>
    public abstract class ContentData : IContent
    {
        public ContentReference ContentLink { get; set; }
        public ContentReference ParentLink { get; set; }
        public string Name { get; set; }
        /// <summary>This content's part of its URL; set from Name when saved without one.</summary>
        public string RouteSegment { get; set; }
        public DateTime? StartPublish { get; set; }
        public DateTime? StopPublish { get; set; }
        public bool IsDeleted { get; set; }

        public virtual ContentData CreateWritableClone() => (ContentData)MemberwiseClone();
    }

    public class PageData : ContentData
    {
        public string PageName { get => Name; set => Name = value; }
    }

    /// <summary>A folder for media.</summary>
    public class ContentFolder : ContentData
    {
    }

    /// <summary>A stored file: its name is the file name and BinaryData its bytes.</summary>
    public class MediaData : ContentData
    {
        public byte[] BinaryData { get; set; }
    }
}
