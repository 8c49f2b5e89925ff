/*
 * Bundle of what a DrawObject callback receives: the object, the Graphics, the bounds, the drawing
 * state, the font and the fore color. The generic form types the object as T.
 */
namespace CymeVia {
public class DrawObjectParams {
	public object Object;
	public System.Drawing.Graphics Graphics;
	public System.Drawing.Rectangle Bounds;
	public ObjectDrawingState State;
	public System.Drawing.Font Font;
	public System.Drawing.Color ForeColor;
}

public class DrawObjectParams<T> {
	public T Object;
	public System.Drawing.Graphics Graphics;
	public ObjectDrawingState State;
	public System.Drawing.Rectangle Bounds;
	public System.Drawing.Font Font;
	public System.Drawing.Color ForeColor;
}
}
