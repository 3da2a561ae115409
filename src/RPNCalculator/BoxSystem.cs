/*
 * Defines a prepend-or-append order flag and an XML read/write contract for layouts.
 */
namespace RPNCalculator 
{
	public enum BoxMatrixOrder { Prepend, Append }

	public interface BoxLayoutPersitible
	{
		void Read(System.Xml.XmlNode node);
		void Write(string name, System.Xml.XmlWriter xml);
	}
}
