/*
 * Internal contract for objects that draw themselves using a supplied Pen and Graphics.
 */
using System.Drawing;

namespace talridor.OperationDesigner
{
  internal interface IDrawable
  {
    void Draw(Pen pen, Graphics graphics);
  }
}
