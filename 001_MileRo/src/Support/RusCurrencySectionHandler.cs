/*
 * Registers one currency with RusCurrency for each child element named "currency", passing its
 * code, whether its male attribute is "1", and the one, two and five forms of its senior and
 * junior units. Other children are skipped.
 */
using System.Windows.Forms;
using System.Configuration;
using System.Xml;

using Secure;
using RFSCryptProvider2;


namespace MileRo.Support 
{
	public class RusCurrencySectionHandler : IConfigurationSectionHandler
	{

		#region IConfigurationSectionHandler Members

		public object Create(object parent, object configContext, XmlNode section)
		{
			foreach (XmlNode node in section.ChildNodes)
				if (node.Name == "currency")
					RusCurrency.Register(
						node.Attributes["code"].InnerText,
						node.Attributes["male"].InnerText == "1",
						node["senior"].Attributes["one"].InnerText,
						node["senior"].Attributes["two"].InnerText,
						node["senior"].Attributes["five"].InnerText,
						node["junior"].Attributes["one"].InnerText,
						node["junior"].Attributes["two"].InnerText,
						node["junior"].Attributes["five"].InnerText);

			// The section yields no object, so its registrations are its only effect.
			return null;
		}

		#endregion
	}
}
