/*
 * Shapes the JSON body for a folder-create request: the new folder's name plus a nested parent
 * object that carries only the parent's id.
 */
namespace ZenviBex
{
    using System.Runtime.Serialization;

    [DataContract(Namespace = "")]
    public class BoxCreateFolder
    {
        [DataMember(Name = "name")]
        public string name;

        [DataMember(Name = "parent")]
        public Parent parent;
    }

    [DataContract(Namespace = "")]
    public class Parent
    {
        [DataMember(Name = "id")]
        public string id;
    }
}
