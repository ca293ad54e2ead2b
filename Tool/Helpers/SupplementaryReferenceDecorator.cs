/*
 * Adds or removes an optional string element named SupplementaryReference at the front of a schema
 * content group. An instance is built around either an element or a group particle. Decorate on an
 * element makes the element optional and finds the group inside the element's inline complex type.
 * Decorate on a particle inserts directly into that group. Remove acts only in the element form
 * and strips the reference from that element's group and from nested child elements.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Schema;
using System.Xml;

namespace Tool.Helpers
{
    public class SupplementaryReferenceDecorator
    {
        private const string SupplementaryRef = "SupplementaryReference";
        private XmlSchemaElement _element;
        private XmlSchemaGroupBase _particle;

        public SupplementaryReferenceDecorator(XmlSchemaElement element)
        {
            _element = element;
        }

        public SupplementaryReferenceDecorator(XmlSchemaGroupBase particle)
        {
            _particle = particle;
        }
        
        public void Decorate()
        {
            // Each constructor sets only one of the two fields, so at most one branch runs.
            if (_element != null)
            {
                DecorateElement();
                return;
            }
            if (_particle != null)
            {
                DecorateParticle();
                return;
            }
        }

        public void Remove()
        {
            if (_element != null)
            {
                RemoveInternal(_element);
                return;
            }
        }

        private void RemoveInternal(XmlSchemaElement element)
        {
            XmlSchemaElement refNode = null;

            // Unlike GetGroup, this examines only the type's direct particle.
            XmlSchemaComplexType ctx = element.SchemaType as XmlSchemaComplexType;
            if (ctx == null)
            {
                return;
            }
            XmlSchemaGroupBase group = ctx.Particle as XmlSchemaGroupBase;
            if (group == null)
            {
                return;
            }

            // Child elements listed before the reference are cleaned recursively. The loop ends at
            // the first element named SupplementaryReference, which is removed after the loop so
            // that Items is not changed during enumeration.
            foreach (XmlSchemaObject schemaObject in group.Items)
            {
                XmlSchemaElement el = schemaObject as XmlSchemaElement;

                if (el != null)
                {
                    if( el !=null && el.Name == SupplementaryRef)
                    {
                        refNode = el;
                        break;
                    }
                    RemoveInternal(el);
                }
            }

            if (refNode != null)
            {
                group.Items.Remove(refNode);
            }
        }

        private void DecorateElement()
        {
            XmlSchemaType type = _element.SchemaType;

            // The element becomes optional even when its type is not an inline complex type and no
            // reference is inserted.
            _element.MinOccurs = new decimal(0);
            
            if (type is XmlSchemaComplexType)
            {
                XmlSchemaComplexType ctx = type as XmlSchemaComplexType;
                XmlSchemaGroupBase group = GetGroup(ctx);
                if (group != null)
                {
                    AddSupplementaryReference(group);
                }
            }
        }

        /// <summary>
        /// Looks for the content group first as the type's direct particle, then as the particle of
        /// a complex-content extension or restriction. It returns null when none of these is a
        /// group, for example with simple content.
        /// </summary>
        private XmlSchemaGroupBase GetGroup(XmlSchemaComplexType ctx)
        {
            XmlSchemaGroupBase group = ctx.Particle as XmlSchemaGroupBase;
            if (group == null)
            {
                //if sequence is in an element, an xmlSchemaComplexType is encountered, and not a xmlSchemaGroupBase (via particle from above),
                //it has a complex structure, so the group has to be found in the xmlSchemaComplexType object
                XmlSchemaComplexContent cctx = ctx.ContentModel as XmlSchemaComplexContent;
                if (cctx != null)
                {
                    //if the group is this type (SessionGetLogOstatus(onsnr) in wsdl ht003e)
                    XmlSchemaComplexContentExtension ccextctx = cctx.Content as XmlSchemaComplexContentExtension;
                    if (ccextctx != null)
                    {
                        group = (ccextctx.Particle as XmlSchemaGroupBase);
                    }

                    //if the group is this type (ht003b)
                    XmlSchemaComplexContentRestriction ccrextctx = cctx.Content as XmlSchemaComplexContentRestriction;
                    if (ccrextctx != null)
                    {
                        group = (ccrextctx.Particle as XmlSchemaGroupBase);
                    }
                }
            }

            return group;
        }

        private void DecorateParticle()
        {
            AddSupplementaryReference(_particle);
        }

        private void AddSupplementaryReference(XmlSchemaGroupBase group)
        {
            // Only index 0 is checked, because that is where the reference is inserted, so
            // repeated Decorate calls add it only once.
            if (group.Items.Count > 0 &&
                (group.Items[0] as XmlSchemaElement)?.Name == SupplementaryRef)
            {
                return;
            }

            group.Items.Insert(0, CreateSupplementaryReference());
        }

        private XmlSchemaElement CreateSupplementaryReference()
        {
            // The reference is an xs:string that may occur at most once and may be absent, so
            // documents without it still match the group.
            return new XmlSchemaElement()
            {
                Name = SupplementaryRef,
                SchemaTypeName = new XmlQualifiedName("string", "http://www.w3.org/2001/XMLSchema"),
                MinOccurs = new decimal(0),
                MaxOccurs = new decimal(1),
            };
        }
    }
}
