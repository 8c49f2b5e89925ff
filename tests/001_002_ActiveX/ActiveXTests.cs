/*
 * Checks the ActiveX wrapper classes for a viewer and a property editor while no real control has
 * been created. Most member calls must throw AxHost.InvalidActiveXStateException, while Enabled
 * and ForeColor still work on the editor. Each event multicaster raises the wrapper's .NET event
 * with the wrapper as sender. Values that handlers write into the event args come back as the
 * multicaster's out parameters or return value. Every test body is passed to Ui.Run.
 */
using System;
using System.Windows.Forms;
using AxInterop.GarraTor;
using AxInterop.MilaZo;
using Xunit;

namespace Tests
{
	/// <summary>
	/// xUnit does not run tests of the same named collection in parallel with each other.
	/// </summary>
	[Collection( "WinForms" )]
	public class ActiveXTests
	{
		[Fact]
		public void ViewerCallsBeforeTheActiveXExistsThrowInvalidActiveXState()
		{
			Ui.Run( () => {
			var viewer = new AxTORTALORViewerCtl();
			// The wrapper is constructed but never hosted, so the ActiveX it wraps does not exist
			// yet.
			Assert.Throws<AxHost.InvalidActiveXStateException>( () => viewer.BackgroundColor );
			Assert.Throws<AxHost.InvalidActiveXStateException>( () => viewer.IsConnected );
			Assert.Throws<AxHost.InvalidActiveXStateException>( () => viewer.ComponentDir = "x" );
			Assert.Throws<AxHost.InvalidActiveXStateException>( () => viewer.get_CameraKey( 1 ) );
			Assert.Throws<AxHost.InvalidActiveXStateException>( () => viewer.ConnectToSOAPsource( "http://h", 1, 2 ) );
			} );
		}

		[Fact]
		public void ViewerMulticasterRaisesEventsAndReturnsTheHandlersAnswers()
		{
			Ui.Run( () => {
			var viewer = new AxTORTALORViewerCtl();
			var mc = new AxTORTALORViewerCtlEventMulticaster( viewer );
			object picked = null, sender = null;
			viewer.OnObjectPicked += ( s, e ) => { sender = s; picked = e.nObjectID; };
			mc.OnObjectPicked( 42 );
			Assert.Same( viewer, sender );
			Assert.Equal( 42, picked );

			viewer.CountShapesSize += ( s, e ) => { e.nShapes = e.nUser + 1; e.nShapesSize = (int)e.valMaxZ; };
			// Trace: nUser is the first argument, 7, so nShapes = 8. valMaxZ is the last double,
			// 9, so nShapesSize = 9.
			mc.CountShapesSize( 7, 2, "f", 0, 0, 0, 0, 1, 1, 9, out int n, out int size );
			Assert.Equal( 8, n );
			Assert.Equal( 9, size );

			viewer.GetModelExtents += ( s, e ) => { e.valMinX = -1; e.valMaxZ = e.pszFilter.Length; };
			// pszFilter "abc" has length 3, so valMaxZ comes back as 3; valMinX is set to -1.
			mc.GetModelExtents( "abc", out double x0, out _, out _, out _, out _, out double z1 );
			Assert.Equal( -1, x0 );
			Assert.Equal( 3, z1 );

			// With no handler attached, the out value keeps its default, false.
			mc.OnControlCreated( out bool init );
			Assert.False( init );
			viewer.OnControlCreated += ( s, e ) => e.bInit3D = true;
			mc.OnControlCreated( out init );
			Assert.True( init );

			int menus = 0;
			viewer.OnContextMenuUp += ( s, e ) => menus++;
			mc.OnContextMenuUp();
			// No handler is attached to OnContextMenuDown, so only the Up call is counted.
			mc.OnContextMenuDown();
			Assert.Equal( 1, menus );
			} );
		}

		[Fact]
		public void EditorCallsBeforeTheActiveXExistThrowButFontForeColorEnabledFallBack()
		{
			Ui.Run( () => {
			var editor = new AxPropertyEditor();
			Assert.Throws<AxHost.InvalidActiveXStateException>( () => editor.Calculate( "1+1" ) );
			Assert.Throws<AxHost.InvalidActiveXStateException>( () => editor.FillStyle );
			Assert.Throws<AxHost.InvalidActiveXStateException>( () => editor.Parameters );
			Assert.Throws<AxHost.InvalidActiveXStateException>( () => editor.CreateParameter( "n", "c", "v", Interop.MilaZo.PEParamType.parString ) );
			// Unlike the calls above, these setters and getters succeed without the control.
			editor.Enabled = false;
			Assert.False( editor.Enabled );
			editor.ForeColor = System.Drawing.Color.Red;
			Assert.Equal( System.Drawing.Color.Red, editor.ForeColor );
			} );
		}

		[Fact]
		public void EditorMulticasterRaisesEventsAndReturnsOutValues()
		{
			Ui.Run( () => {
			var editor = new AxPropertyEditor();
			var mc = new AxPropertyEditorEventMulticaster( editor );
			// With no handler, the multicaster returns 0 and leaves every out value null.
			Assert.Equal( 0, mc.OnGetParamVariants( null, out object keys, out _, out _ ) );
			Assert.Null( keys );

			editor.OnGetParamVariants += ( s, e ) => { e.pKeys = new[] { 1, 2 }; e.pValues = new[] { "a", "b" }; return 1; };
			// The handler's return value becomes the call's result. pComments was never set, so it
			// stays null.
			Assert.Equal( 1, mc.OnGetParamVariants( null, out keys, out object values, out object comments ) );
			Assert.Equal( new[] { 1, 2 }, keys );
			Assert.Equal( new[] { "a", "b" }, values );
			Assert.Null( comments );

			editor.OnGetParamDetails += ( s, e ) => { e.pDetails = "d"; return 2; };
			Assert.Equal( 2, mc.OnGetParamDetails( null, out object details ) );
			Assert.Equal( "d", details );

			int flags = 0;
			object sender = null;
			editor.OnParamModified += ( s, e ) => { sender = s; flags = e.flags; };
			mc.OnParamModified( null, 5 );
			Assert.Same( editor, sender );
			Assert.Equal( 5, flags );
			// OnSpecialEdit has no handler, so it yields 0.
			Assert.Equal( 0, mc.OnSpecialEdit( null ) );
			} );
		}
	}
}
