/*
 * Attribute helpers that step back to the owning element after a successful MoveToAttribute, so
 * the navigator's position is unchanged afterwards.
 */
using System.Xml.XPath;

namespace Tool.Classes.Runtime.Extensions
{
	static class XPathNavigatorExtensions
	{
		public static bool HasAttribute(this XPathNavigator navigator, string localName, string namespaceUri)
		{
			var found = navigator.MoveToAttribute(localName, namespaceUri);
			if (found)
				navigator.MoveToParent();
			return found;
		}
		public static bool TryGetAttribute(this XPathNavigator navigator, string localName, string namespaceUri, out string value)
		{
			var found = navigator.MoveToAttribute(localName, namespaceUri);
			if (found)
			{
				value = navigator.Value;
				navigator.MoveToParent();
				return found;
			}
			// On a miss, MoveToAttribute does not move the navigator, so only the out value needs
			// resetting.
			value = null;
			return found;
		}
	}
}
