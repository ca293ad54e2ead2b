using System;
using System.Drawing;
using Lanrinex;

namespace talridor.OperationDesigner
{
    /// <summary>
    /// An operation placed on the design surface: one step of the multiple-message operation. It
    /// wraps the Lanrinex operation design (which names the web-service operation and holds the
    /// step's message mapping) and carries the step's place in the order (Id).
    /// </summary>
    public class Operation : SurfaceObject
    {
        public const int DefaultWidth = 150;
        public const int DefaultHeight = 30;

        private static readonly Font NameFont = new Font("Arial", 8f);

        public Operation()
        {
            GUID = Guid.NewGuid();
            IsDefined = true;
            Rectangle = new Rectangle(0, 0, DefaultWidth, DefaultHeight);
        }

        public int Id { get; set; }

        public Guid GUID { get; set; }

        public string Name { get; set; }

        public string BatchUrl { get; set; }

        public WebServiceTypeEnum WebServiceType { get; set; }

        public string AlternativeOutputSchemaRootNodeName { get; set; }

        public bool IsSelected { get; set; }

        /// <summary>
        /// False once the step's mapping has been made out of date by a change before it; such a
        /// step is drawn in red until it is defined again.
        /// </summary>
        public bool IsDefined { get; set; }

        public global::Lanrinex.OperationDesign OperationDesign { get; set; }

        /// <summary>
        /// The web-service operation this step calls.
        /// </summary>
        public global::Lanrinex.Operation OperationDefinition
        {
            get { return OperationDesign == null ? null : OperationDesign.Operation; }
        }

        /// <summary>
        /// The step's message mapping, kept in its operation design.
        /// </summary>
        public LanrinexLargeString MappingXml
        {
            get { return OperationDesign.MappingXML; }
        }

        public static Operation FromOperationDesign(global::Lanrinex.OperationDesign operationDesign)
        {
            Operation operation = new Operation();
            operation.OperationDesign = operationDesign;
            operation.GUID = operationDesign.GUID;
            operation.AlternativeOutputSchemaRootNodeName = operationDesign.AlternativeOutputSchemaRootNodeName;
            global::Lanrinex.Operation definition = operationDesign.Operation;
            if (definition != null)
            {
                operation.Name = definition.Name;
                operation.BatchUrl = definition.BatchUrl;
                operation.WebServiceType = WebServiceTypeOf(definition);
            }
            return operation;
        }

        /// <summary>
        /// The step's operation design, carrying the name its output root takes in the design.
        /// </summary>
        public global::Lanrinex.OperationDesign ToOperationDesign(global::Lanrinex.Lanrinex lanrinex)
        {
            if (OperationDesign == null)
            {
                OperationDesign = lanrinex.CreateOperationDesign(lanrinex.GUID);
            }
            OperationDesign.AlternativeOutputSchemaRootNodeName = AlternativeOutputSchemaRootNodeName;
            return OperationDesign;
        }

        internal static WebServiceTypeEnum WebServiceTypeOf(global::Lanrinex.Operation definition)
        {
            HttpOperation httpOperation = definition as HttpOperation;
            if (httpOperation != null && httpOperation.ParentWebService != null)
            {
                switch (httpOperation.ParentWebService.Type)
                {
                    case global::Lanrinex.WebServiceType.GDATA:
                        return WebServiceTypeEnum.GDATA;
                    case global::Lanrinex.WebServiceType.ODATA:
                        return WebServiceTypeEnum.ODATA;
                    case global::Lanrinex.WebServiceType.SDATA:
                        return WebServiceTypeEnum.SDATA;
                }
            }
            else if (definition is WsdlOperation)
            {
                return WebServiceTypeEnum.WSDL;
            }
            return WebServiceTypeEnum.OTHER;
        }

        protected virtual Color TextColor
        {
            get { return IsDefined ? Color.Black : Color.Red; }
        }

        public override void Draw(Pen pen, Graphics graphics)
        {
            Rectangle rectangle = Rectangle;
            using (Brush fill = new SolidBrush(IsSelected ? Color.LightSteelBlue : Color.WhiteSmoke))
            {
                graphics.FillRectangle(fill, rectangle);
            }
            using (Pen border = new Pen(pen.Color, IsSelected ? 2f : 1f))
            {
                graphics.DrawRectangle(border, rectangle);
            }
            using (Brush text = new SolidBrush(TextColor))
            using (StringFormat format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center, Trimming = StringTrimming.EllipsisCharacter })
            {
                graphics.DrawString(Name ?? string.Empty, NameFont, text, rectangle, format);
            }
        }
    }

    /// <summary>
    /// The fixed input, output and error data boxes of the design. They take part in the
    /// connector chain like operations but are never written to the design.
    /// </summary>
    public class DrawableDataPart : Operation
    {
        public DrawableDataPart()
        {
            ForeColor = Color.Black;
        }

        public Color ForeColor { get; set; }

        public string InternalName { get; set; }

        protected override Color TextColor
        {
            get { return IsDefined ? ForeColor : Color.Red; }
        }
    }
}
