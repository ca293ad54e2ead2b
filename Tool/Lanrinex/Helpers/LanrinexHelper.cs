/*
 * Merges the web services and multiple operations of one Lanrinex into another by editing their
 * XML dumps. IncorporateLanrinex records the target's existing multiple-operation names. It then
 * extracts both child lists from the source, with GUIDs remapped through one shared map, and
 * renames any clashing multiple operations. The fragments are appended to the target's matching
 * elements and the dump is written back. Only then are Parent values reset through the object
 * model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Lanrinex.Helpers
{
    public class LanrinexHelper
    {
        /// <summary>
        /// Order matters: oldNames is read before anything is merged, so clashes are checked
        /// against the target's own operations only, and the Parent fixes run after XMLDump has
        /// been replaced.
        /// </summary>
        public static void IncorporateLanrinex( Lanrinex target, Lanrinex lanrinex )
        {
            string webServicesXml, multipleOperationsXml;
            List<string> oldNames = multipleOperationNamesFromLanrinex( target );
            extractDataXmls( lanrinex, out webServicesXml, out multipleOperationsXml );

            multipleOperationsXml = encureMultipleOperationNamesNotOverlapped( multipleOperationsXml, oldNames );
            incorporateXmlsIntoLanrinex( target, webServicesXml, multipleOperationsXml );
            fixWebServicesParents( target );
            fixMultipleOperationsParents( target );
        }

        private static void incorporateXmlsIntoLanrinex( Lanrinex lanrinex, string webServicesXml, string multipleOperationsXml )
        {
            XmlDocument xmlDoc = new XmlDocument();
            string xml = lanrinex.XMLDump;
            xmlDoc.LoadXml( xml );
            // Both fragments are appended to the existing children; if either element is absent,
            // SelectSingleNode yields null and the append throws.
            incorporateXmlsIntoXml( xmlDoc, "/orbtcwx:lanrinex/orbtcwx:MultipleOperations", multipleOperationsXml );
            incorporateXmlsIntoXml( xmlDoc, "/orbtcwx:lanrinex/orbtcwx:WebServices", webServicesXml );

            lanrinex.XMLDump = xmlDoc.OuterXml;
        }

        private static void incorporateXmlsIntoXml( XmlDocument xmlDocument, string xpath, string xml )
        {
            XmlNamespaceManager namespaceManager = new XmlNamespaceManager( xmlDocument.NameTable );
            namespaceManager.AddNamespace( "orbtcwx", Lanrinex.NAMESPACE );
            XmlNode node = xmlDocument.SelectSingleNode( xpath, namespaceManager );
            // Appending to InnerXml re-parses the old content together with the new fragment.
            node.InnerXml += xml;
        }

        private static void extractDataXmls( Lanrinex lanrinex, out string webServicesXml, out string multipleOperationsXml )
        {
            string xml = lanrinex.XMLDump;

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml( xml );
            XmlNamespaceManager namespaceManager = new XmlNamespaceManager( xmlDoc.NameTable );
            namespaceManager.AddNamespace( "orbtcwx", Lanrinex.NAMESPACE );
            
            // Both sections share one map, so a GUID that occurs in both receives the same
            // replacement.
            Dictionary<string, string> guidMap = XmlHelper.NewGuidMap();
            XmlNode webServices = xmlDoc.SelectSingleNode( "/orbtcwx:lanrinex/orbtcwx:WebServices", namespaceManager );
            XmlNode multipleOperations = xmlDoc.SelectSingleNode( "/orbtcwx:lanrinex/orbtcwx:MultipleOperations", namespaceManager );
            XmlHelper.RemapGuid( webServices, guidMap );
            XmlHelper.RemapGuid( multipleOperations, guidMap );
            webServicesXml = webServices.InnerXml;
            multipleOperationsXml = multipleOperations.InnerXml;
        }

        private static void fixWebServicesParents( Lanrinex lanrinex )
        {
            // Every web service in the merged result is reassigned, including ones that were
            // already in the target.
            foreach ( WebService webService in lanrinex.WebServices )
            {
                webService.Parent = lanrinex.GUID;
            }
        }

        private static void fixMultipleOperationsParents( Lanrinex lanrinex )
        {
            foreach ( MultipleOperation multipleOperation in lanrinex.MultipleOperations )
            {
                multipleOperation.Parent = lanrinex.GUID;
            }
        }

        private static List<string> multipleOperationNamesFromLanrinex( Lanrinex lanrinex )
        {
            List<string> names = new List<string>();
            foreach( MultipleOperation multipleOperation in lanrinex.MultipleOperations )
            {
                names.Add( multipleOperation.Name );
            }
            return names;
        }

        private static List<string> GetNamesFromXmlList( XmlNodeList list )
        {
            List<string> names = new List<string>();

            foreach( XmlNode node in list )
            {
                // Callers pass nodes already filtered to those carrying a Name attribute.
                names.Add( node.Attributes[ "Name" ].Value );
            }

            return names;
        }

        private static string encureMultipleOperationNamesNotOverlapped( string xml, List<string> oldNames )
        {
            // A whitespace-only fragment has nothing to rename and yields an empty string, so
            // nothing is appended.
            if( xml.Trim() == "" )
            {
                return "";
            }

            XmlDocument xmlDoc = new XmlDocument();
            // The fragment can hold several top-level elements, so it is wrapped in a temporary
            // root to form a well-formed document.
            xmlDoc.LoadXml( "<root>"+xml+"</root>" );

            List<string> newNames = new List<string>();

            XmlNamespaceManager namespaceManager = new XmlNamespaceManager( xmlDoc.NameTable );
            namespaceManager.AddNamespace( "lanrinex", Lanrinex.NAMESPACE );
            // Only direct children that carry a Name attribute are renamed.
            XmlNodeList multipleOperations = xmlDoc.DocumentElement.SelectNodes( "lanrinex:MultipleOperation[@Name]", namespaceManager );

            newNames = GetNamesFromXmlList( multipleOperations );
            foreach( XmlNode multipleOperation in multipleOperations )
            {
                string name = multipleOperation.Attributes[ "Name" ].Value;
                // newNames holds the incoming names before any renaming. Example: old {A},
                // incoming {A, Copy_of_A}. A clashes and becomes Copy_of_A, which is already
                // incoming, so it becomes Copy_of_Copy_of_A. That name is not in oldNames, so the
                // loop stops.
                while( oldNames.Contains( name ) )
                {
                    name = LangaugeConstants.GetStringDefault( (uint)LangaugeConstants.WSMSTR.Copy_of_, "Copy_of_" ) + name;
                    while( newNames.Contains( name ) )
                    {
                        name = LangaugeConstants.GetStringDefault( (uint)LangaugeConstants.WSMSTR.Copy_of_, "Copy_of_" ) + name;
                    }
                }
                multipleOperation.Attributes[ "Name" ].Value = name;
            }

            // Unwraps the temporary root so the caller gets a bare fragment again.
            return xmlDoc.SelectSingleNode( "/root" ).InnerXml;
        }
    }
}
