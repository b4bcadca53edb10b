/*
 * Entity for one queued indexing action, mapped to table IndexingQueue in schema hawk, with a
 * database-generated Guid key.
 */
using EPiServer.Core;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dalnonix.Lorlatix.Connector.Core
{
    [Table("IndexingQueue", Schema = "hawk")]
    public class IndexingQueueItem
    {
        private ContentReference _itemReference;
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public Guid Id { get; set; }

        [Required]
        public string Action { get; set; }
        [Required]
        public string EventType { get; set; }

        /// <summary>
        /// Private column holding the reference as text. It is mapped through the convention in
        /// LorlatixDbContext.
        /// </summary>
        [Column, Required]
        private string Item { get; set; }

        [NotMapped]
        public ContentReference ItemReference
        {
            get
            {
                // After loading from the database only Item is set, so the reference is parsed
                // from it on first read and cached.
                if (ContentReference.IsNullOrEmpty(_itemReference))
                    _itemReference = ContentReference.Parse(Item);
                return _itemReference;
            }
            set
            {
                // The version is dropped, so different versions of the same content produce the
                // same stored Item.
                ContentReference referenceWithoutVersion = value.ToReferenceWithoutVersion();

                _itemReference = referenceWithoutVersion;
                Item = referenceWithoutVersion.ToString();
            }
        }

        /// <summary>
        /// Defaults to the UTC time at which the object was created.
        /// </summary>
        public DateTime Timestamp { get; set; } = DateTime.UtcNow;
    }
}
