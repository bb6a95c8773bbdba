/*
 * Describes the XML layout of the subscription file: a root with a dateCreated attribute and a
 * SettingList of Setting elements, each with a key attribute and its value as element text.
 */
namespace Tvsu.Util
{
public class SystemUpdateSubscription {
    [System.Xml.Serialization.XmlAttribute("dateCreated")]
    public string CreatedDate { get; set; }

    [System.Xml.Serialization.XmlArray("SettingList")]
    [System.Xml.Serialization.XmlArrayItem("Setting")]
    public Setting[] settings {get;set;}
}

public class Setting {
    [System.Xml.Serialization.XmlAttribute("key")]
    public string Key { get; set; }

    [System.Xml.Serialization.XmlText()]
    public string Value { get; set; }

}
}
