/*
 * Maps the JSON replies for folder listings and folder creation onto plain field classes for
 * DataContractJsonSerializer. BoxFolderItems holds a list of BoxEntry items with its counts and
 * sort order. BoxObjectInfo nests the smaller types: Collection for its path and item lists,
 * MiniUser for the creating, modifying and owning users, MiniFolder for the parent, and SharedLink
 * with its Permissions. Keys missing from a reply leave their fields at null, zero or false, and
 * every timestamp stays an unparsed string.
 */
namespace ZenviBex
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [DataContract(Namespace="")]
    public class BoxFolderItems
    {
        [DataMember(Name="total_count")]
        public int total_count;
        /// <summary>
        /// A reply without an entries key leaves this list null rather than empty, so callers check
        /// for null before iterating.
        /// </summary>
        [DataMember(Name="entries")]
        public List<BoxEntry> entries;
        [DataMember(Name="offset")]
        public int offset;
        [DataMember(Name="limit")]
        public int limit;
        /// <summary>
        /// One Order per sort key, each with the field name and direction kept as the reply's
        /// strings.
        /// </summary>
        [DataMember(Name="order")]
        public List<Order> order;
    }

    /// <summary>
    /// Full item description returned when a folder is created. The JSON key comes from each
    /// DataMember Name.
    /// </summary>
    [DataContract(Namespace = "")]
    public class BoxObjectInfo
    {
        [DataMember(Name = "type")]
        public string type;

        [DataMember(Name = "id")]
        public string id;

        [DataMember(Name = "sequence_id")]
        public string sequence_id;

        [DataMember(Name = "etag")]
        public string etag;

        [DataMember(Name = "name")]
        public string name;

        [DataMember(Name = "created_at")]
        public string created_at;

        [DataMember(Name = "modified_at")]
        public string modified_at;

        [DataMember(Name = "description")]
        public string description;

        /// <summary>
        /// size is an int, so the serializer can only place values up to 2,147,483,647 in it.
        /// </summary>
        [DataMember(Name = "size")]
        public int size;

        /// <summary>
        /// path_collection and item_collection share the Collection type, so each comes back as its
        /// own BoxEntry list with its own counts.
        /// </summary>
        [DataMember(Name = "path_collection")]
        public Collection path_collection;

        [DataMember(Name = "created_by")]
        public MiniUser created_by;

        [DataMember(Name = "modified_by")]
        public MiniUser modified_by;

        [DataMember(Name = "owned_by")]
        public MiniUser owned_by;

        [DataMember(Name = "trashed_at")]
        public string trashed_at;

        [DataMember(Name = "purged_at")]
        public string purged_at;

        [DataMember(Name = "content_created_at")]
        public string content_created_at;

        [DataMember(Name = "content_modified_at")]
        public string content_modified_at;

        [DataMember(Name = "shared_link")]
        public SharedLink shared_link;

        [DataMember(Name = "folder_upload_email")]
        public FolderUploadEmail folder_upload_email;

        [DataMember(Name = "parent")]
        public MiniFolder parent;

        [DataMember(Name = "item_status")]
        public string item_status;

        [DataMember(Name = "item_collection")]
        public Collection item_collection;

        [DataMember(Name = "sync_state")]
        public string sync_state;

        /// <summary>
        /// Defaults to false when the reply omits the key, so false alone cannot tell an absent key
        /// from a false value.
        /// </summary>
        [DataMember(Name = "has_collaborations")]
        public bool has_collaborations;
    }//end class BoxObjectInfo


    [DataContract(Namespace = "")]
	public class Order
	{
		[DataMember(Name="by")]
		public string by;
		[DataMember(Name="direction")]
		public string direction;
	}

	/// <summary>
	/// Has the same count and entry fields as BoxFolderItems but no order list; it is used for the
	/// lists nested inside BoxObjectInfo.
	/// </summary>
	[DataContract(Namespace = "")]
	public class Collection
	{
		[DataMember(Name="total_count")]
		public int total_count;
		[DataMember(Name="entries")]
		public List<BoxEntry> entries;
		[DataMember(Name="offset")]
		public int offset;
		[DataMember(Name="limit")]
		public int limit;
	}

	[DataContract(Namespace = "")]
	public class MiniFolder
	{
		[DataMember(Name="type")]
		public string type;
		[DataMember(Name="id")]
		public string id;
		[DataMember(Name="sequence_id")]
		public string sequence_id;
		[DataMember(Name="etag")]
		public string etag;
		[DataMember(Name="name")]
		public string name;
	}

	[DataContract(Namespace = "")]
	public class FolderUploadEmail
	{
		[DataMember(Name="access")]
		public string access;
		[DataMember(Name="email")]
		public string email;
	}

	[DataContract(Namespace = "")]
	public class Permissions
	{
		[DataMember(Name="can_download")]
		public bool can_download;
		[DataMember(Name="can_preview")]
		public bool can_preview;
	}

	/// <summary>
	/// Stays null on BoxObjectInfo when the reply has no shared_link key or sets it to JSON null;
	/// the two counts default to zero when absent.
	/// </summary>
	[DataContract(Namespace = "")]
	public class SharedLink
	{
		[DataMember(Name="url")]
		public string url;
		[DataMember(Name="download_url")]
		public string download_url;
		[DataMember(Name="vanity_url")]
		public string vanity_url;
		[DataMember(Name="is_password_enabled")]
		public bool is_password_enabled;
		[DataMember(Name="unshared_at")]
		public string unshared_at;
		[DataMember(Name="download_count")]
		public int download_count;
		[DataMember(Name="preview_count")]
		public int preview_count;
		[DataMember(Name="access")]
		public string access;
		[DataMember(Name="permissions")]
		public Permissions permissions;
	}

	[DataContract(Namespace = "")]
	public class MiniUser
	{
		[DataMember(Name="type")]
		public string type;
		[DataMember(Name="id")]
		public string id;
		[DataMember(Name="name")]
		public string name;
		[DataMember(Name="login")]
		public string login;
	}

	/// <summary>
	/// The single entry type for both folder listings and nested collections; type stays the
	/// reply's raw string and sha1 stays null for entries whose reply omits it.
	/// </summary>
	[DataContract(Namespace = "")]
	public class BoxEntry
	{
		[DataMember(Name="type")]
		public string type;
		[DataMember(Name="id")]
		public string id;
		[DataMember(Name="sequence_id")]
		public string sequence_id;
		[DataMember(Name="etag")]
		public string etag;
		[DataMember(Name="name")]
		public string name;
		[DataMember(Name="sha1")]
		public string sha1;
	}
}
