/*
 * Anything exposing an element name; IRule builds on it.
 */
namespace Telrevex.XmlPackageProcessor
{ 
    using System;
    using System.Xml.Serialization;

    public interface IElement
    {
        String ElementName { get; }
    }
}
