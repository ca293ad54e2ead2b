/*
 * Checks how HttpHeadersHelper.InjectHttpHeaders adds an HttpHeaders element to a request
 * element's schema. The element holds only the headers that allow mapping and goes first in the
 * request's content. For a derived request it goes into the base type when a schema is passed, and
 * a simple-typed request gets a new complex type to hold it. Each test parses a small schema,
 * builds an operation with one mappable and one fixed header, injects, and walks the schema object
 * model down to HttpHeaders.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Schema;
using Lanrinex;
using solvelio;
using Xunit;

namespace Tool.Tests.Solvelio
{
    public class HttpHeadersHelperTests
    {
        private const string Xs = "http://www.w3.org/2001/XMLSchema";

        private static WsdlOperation OperationWithHeaders()
        {
            // Builds a fresh project with one service and one operation. The operation carries two
            // input headers: X-Mapped allows mapping and X-Fixed does not.
            var project = new global::Lanrinex.Lanrinex();
            WsdlWebService service = project.CreateWsdlWebService(Guid.Empty);
            WsdlOperation operation = project.CreateWsdlOperation(service, service.GUID);
            foreach (var spec in new[] { Tuple.Create("X-Mapped", true), Tuple.Create("X-Fixed", false) })
            {
                Header header = project.CreateHeader(operation.GUID);
                header.Name = spec.Item1;
                header.AllowMapping = spec.Item2;
                operation.InputHttpHeaders.Add(header);
            }
            return operation;
        }

        private static XmlSchema Read(string xml)
        {
            // Wraps the fragment in an xs:schema root; with a null handler, XmlSchema.Read throws
            // on a schema error instead of reporting it.
            return XmlSchema.Read(new StringReader("<xs:schema xmlns:xs='" + Xs + "'>" + xml + "</xs:schema>"), null);
        }

        private static XmlSchemaElement HeadersOf(XmlSchemaGroupBase group)
        {
            // Requires HttpHeaders to be the group's first item, which is how every test checks
            // that the headers come before the request's own content.
            var headers = (XmlSchemaElement)group.Items[0];
            Assert.Equal("HttpHeaders", headers.Name);
            return headers;
        }

        [Fact]
        public void MappableHeadersGoFirstIntoTheRequestSequence()
        {
            XmlSchema schema = Read("<xs:element name='Req'><xs:complexType><xs:sequence><xs:element name='a'/></xs:sequence></xs:complexType></xs:element>");
            var element = (XmlSchemaElement)schema.Items[0];

            HttpHeadersHelper.InjectHttpHeaders(schema, element, OperationWithHeaders());

            var sequence = (XmlSchemaSequence)((XmlSchemaComplexType)element.SchemaType).Particle;
            // The sequence holds two items, the original a element and HttpHeaders.
            Assert.Equal(2, sequence.Items.Count);
            var headerItems = ((XmlSchemaSequence)((XmlSchemaComplexType)HeadersOf(sequence).SchemaType).Particle).Items;
            // X-Fixed does not allow mapping, so it is left out of the headers.
            Assert.Equal(new[] { "X-Mapped" }, headerItems.Cast<XmlSchemaElement>().Select(e => e.Name).ToArray());
        }

        private const string DerivedRequest =
            "<xs:complexType name='Base'><xs:sequence><xs:element name='b'/></xs:sequence></xs:complexType>" +
            "<xs:element name='Req'><xs:complexType><xs:complexContent><xs:extension base='Base'>" +
            "<xs:sequence><xs:element name='e'/></xs:sequence></xs:extension></xs:complexContent></xs:complexType></xs:element>";

        [Fact]
        public void DerivedRequestGetsHeadersInItsBaseTypeOnlyWhenTheSchemaCompiles()
        {
            XmlSchema schema = Read(DerivedRequest);
            var element = (XmlSchemaElement)schema.Items[1];
            HttpHeadersHelper.InjectHttpHeaders(schema, element, OperationWithHeaders());
            // With the schema passed in, the headers go into the named Base type at item 0 rather
            // than into the extension.
            HeadersOf((XmlSchemaGroupBase)((XmlSchemaComplexType)schema.Items[0]).Particle);

            // Without a schema to compile, the extension's own sequence receives them.
            XmlSchema uncompiled = Read(DerivedRequest);
            element = (XmlSchemaElement)uncompiled.Items[1];
            HttpHeadersHelper.InjectHttpHeaders(null, element, OperationWithHeaders());
            var extension = (XmlSchemaComplexContentExtension)((XmlSchemaComplexContent)((XmlSchemaComplexType)element.SchemaType).ContentModel).Content;
            HeadersOf((XmlSchemaGroupBase)extension.Particle);
            // Base keeps its single b element, so the base type is left untouched when no schema
            // is given.
            Assert.Single(((XmlSchemaSequence)((XmlSchemaComplexType)uncompiled.Items[0]).Particle).Items);
        }

        [Fact]
        public void SimpleTypedRequestBecomesAComplexTypeHoldingTheHeaders()
        {
            XmlSchema simple = Read("<xs:element name='Req'><xs:simpleType><xs:restriction base='xs:string'/></xs:simpleType></xs:element>");
            var simpleElement = (XmlSchemaElement)simple.Items[0];
            HttpHeadersHelper.InjectHttpHeaders(simple, simpleElement, OperationWithHeaders());
            // The simple type is replaced by a complex type whose particle starts with
            // HttpHeaders.
            HeadersOf((XmlSchemaGroupBase)((XmlSchemaComplexType)simpleElement.SchemaType).Particle);

            // A null element has to be accepted; the test passes as long as this call returns
            // without throwing.
            HttpHeadersHelper.InjectHttpHeaders(simple, null, OperationWithHeaders());
        }
    }
}
