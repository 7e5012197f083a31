/*
 * Pairs an entry name with a collection of responses as one XML-serializable record; the empty
 * constructor lets the XML serializer create instances.
 */
namespace VeldaTro.Britenix.Portable.Library
{

  [System.Runtime.Serialization.DataContract]
  [System.ServiceModel.XmlSerializerFormatAttribute]
  public class ClipboardResponses
  {

    [System.Xml.Serialization.XmlElement]
    public string EntryName { get; set; }

    [System.Xml.Serialization.XmlElement]
    public ResponseCollection rc { get; set; }

    public ClipboardResponses()
    { }

    public ClipboardResponses(string EntryNameNew, ResponseCollection rcNew)
    {
      EntryName = EntryNameNew;
      // Keeps the caller's collection object itself rather than a copy, so later changes to it
      // show through here.
      rc = rcNew;
    }

  }

}
