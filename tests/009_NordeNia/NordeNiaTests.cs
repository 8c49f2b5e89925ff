/*
 * WinForms tests that drive the application's connect dialog, start-up and progress form on the UI
 * thread provided by Ui.Run and Ui.Pump. The lazy init starts the program once per process, with
 * its settings file in a fresh temporary folder. Dialog lets a test act on a modal dialog: a timer
 * finds the visible connect dialog while the show call blocks. The "WinForms" collection keeps
 * these tests from running in parallel with each other.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using CymeVia;
using CymeVia.WinForms;
using LightweightDataAccess;
using NordeNia;
using Xunit;
using FM = CymeVia.FormManager;

namespace Tests
{
	[Collection( "WinForms" )]
	public class NordeNiaTests
	{
		/// <summary>
		/// Lazy runs the start-up only once, no matter how many test instances read it.
		/// </summary>
		static readonly Lazy<bool> init = new Lazy<bool>( () => {
			App.Program.SettingsPath = Path.Combine( Path.GetTempPath(), "cadlib_test_" + Guid.NewGuid().ToString( "N" ), "connection.xml" );
			Ui.Run( App.Program.Start );
			return true;
		} );

		public NordeNiaTests() { _ = init.Value; }

		/// <summary>
		/// Finds the named control anywhere below the form and returns its single child of type T.
		/// It throws when the name is missing or the child count is not exactly one.
		/// </summary>
		static T Core<T>( Form f, string name ) where T : Control { return f.Controls.Find( name, true )[0].Controls.OfType<T>().Single(); }
		static T Core<T>( Control c ) where T : Control { return c.Controls.OfType<T>().Single(); }
		static void Click( Form f, string name ) { Core<CymeVia.WinForms.ButtonBase>( f, name ).PerformClick(); }

		static void PumpUntil( Func<bool> done )
		{
			// Pumps in small steps until the condition holds or 15 seconds pass. The final assert
			// turns a timeout into a test failure.
			for( var sw = Stopwatch.StartNew(); !done() && sw.ElapsedMilliseconds < 15000; )
				Ui.Pump( 1 );
			Assert.True( done() );
		}

		/// <summary>Shows the connect dialog modally and runs act on it once it is up; unless act accepts it, it is then hidden.</summary>
		static bool Dialog( Func<bool> show, Action<frmDbConnect> act )
		{
			Exception error = null;
			// show() blocks in the modal loop, but timer ticks still run inside that loop. Polling
			// every 50 ms lets act run against the dialog once it is visible.
			var timer = new Timer { Interval = 50 };
			timer.Tick += ( s, e ) => {
				var d = Application.OpenForms.OfType<frmDbConnect>().FirstOrDefault( f => f.Visible );
				if( d == null ) return;
				// The timer is stopped before act, so act runs only once even if it pumps messages
				// itself.
				timer.Stop();
				// An exception inside a Tick handler would not reach the test, so it is kept and
				// rethrown once show() has returned.
				try { act( d ); } catch( Exception x ) { error = x; }
				// Hiding a modal form ends its modal loop, so show() returns even when act did not
				// accept the dialog.
				if( d.DialogResult != DialogResult.OK ) d.Hide();
			};
			timer.Start();
			try {
				var ok = show();
				if( error != null ) throw new Exception( "In the dialog: " + error.Message, error );
				return ok;
			} finally { timer.Dispose(); }
		}

		static RadioButton Pg( frmDbConnect d ) { return Core<RadioButton>( d.Controls.OfType<AppRadioButton>().Single( r => r.ModelingParam == "PG" ) ); }

		static void FillPgLogin( frmDbConnect d, string password )
		{
			Pg( d ).Checked = true;
			Core<RadioButton>( d, "DbConnectDbmsAuth" ).Checked = true;
			// Pumping lets the dialog react to the choice: the port field is shown and the ODBC
			// field hidden.
			Ui.Pump( 2 );
			Assert.True( d.Controls.Find( "DbConnectPort", true )[0].Visible );
			Assert.False( d.Controls.Find( "DbConnectOdbc", true )[0].Visible );
			Core<ComboBox>( d, "DbConnectServer" ).Text = TestDb.Host;
			Core<NumericUpDown>( d, "DbConnectPort" ).Value = int.Parse( TestDb.Port );
			Core<TextBox>( d, "DbConnectUser" ).Text = TestDb.User;
			Core<TextBox>( d, "DbConnectPassword" ).Text = password;
		}

		[Fact]
		public void DialogListsTheServersDatabasesRefusesAWrongPasswordAndAcceptsTheRightOne()
		{
			Ui.Run( () => {
				var ok = Dialog( () => FM.OkCancel( "frmDbConnect" ), d => {
					FillPgLogin( d, TestDb.Password );
					var db = Core<ComboBox>( d, "DbConnectDatabase" );
					db.DroppedDown = true;
					// The database list may fill in later, so this pumps until the test database
					// appears, up to the PumpUntil limit.
					PumpUntil( () => db.Items.Cast<object>().Any( i => i.ToString() == TestDb.Database ) );
					db.DroppedDown = false;
					Assert.DoesNotContain( "template0", db.Items.Cast<object>().Select( i => i.ToString() ) );
					db.Text = TestDb.Database;
					Core<TextBox>( d, "DbConnectPassword" ).Text = "wrong";
					// With the wrong password the dialog must stay open and show a message
					// mentioning the password.
					Click( d, "DbConnectAccept" );
					Ui.Pump( 2 );
					Assert.True( d.Visible );
					var message = d.Controls.Find( "DbConnectMessage", true )[0];
					Assert.True( message.Visible );
					Assert.Contains( "password", message.Text );
					Core<TextBox>( d, "DbConnectPassword" ).Text = TestDb.Password;
					Click( d, "DbConnectAccept" );
				} );
				Assert.True( ok );
				// After acceptance, the view model builds parameters that match what was entered.
				var dbcp = Main.GetViewModelInstance<vmDbConnect>().MakeConnectionParameters();
				Assert.Equal( EServerType.PGSQL, dbcp.ServerType );
				Assert.Equal( TestDb.Database, dbcp.Database.ToString() );
				Assert.Equal( int.Parse( TestDb.Port ), dbcp.Port.Value );
				Assert.False( dbcp.IsOSAuthentication );
			} );
		}

		[Fact]
		public void AppStartOpensTheLibraryFromSavedParameters()
		{
			// The shared test library is created first, so the database named in the settings
			// exists.
			_ = TestLibrary.Shared;
			Directory.CreateDirectory( Path.GetDirectoryName( App.Program.SettingsPath ) );
			// The saved settings carry no password; the dialog must come up prefilled from them,
			// and only the password is typed in.
			new XElement( "connection", new XAttribute( "serverType", "PGSQL" ), new XAttribute( "server", TestDb.Host ), new XAttribute( "port", TestDb.Port ),
				new XAttribute( "database", TestLibrary.SharedName ), new XAttribute( "user", TestDb.User ) ).Save( App.Program.SettingsPath );
			Ui.Run( () => {
				var library = new TestLibrary();
				Assert.True( Dialog( () => App.Program.Connect( library, false ), d => {
					Assert.True( Pg( d ).Checked );
					Assert.Equal( TestDb.Host, Core<ComboBox>( d, "DbConnectServer" ).Text );
					Assert.Equal( TestLibrary.SharedName, Core<ComboBox>( d, "DbConnectDatabase" ).Text );
					Assert.Equal( TestDb.User, Core<TextBox>( d, "DbConnectUser" ).Text );
					Core<TextBox>( d, "DbConnectPassword" ).Text = TestDb.Password;
					Click( d, "DbConnectAccept" );
				} ), string.Join( "; ", library.Errors ) );
				Assert.True( library.CurrentUser > 0 );
				library.Disconnect();
				// Disconnecting rewrites the settings file, still without a password.
				Assert.Null( XElement.Load( App.Program.SettingsPath ).Attribute( "password" ) );
			} );
		}

		[Fact]
		public void ProgressValuesReachTheBarsAndTextsAndCloseClearsThem()
		{
			Ui.Run( () => {
				var f = (Form)FM.ShowNonModal( "ProgressOverall" );
				var vm = Main.GetViewModel<vmProgress>();
				bool closed = false;
				vm.SetCloseHandler( () => closed = true );
				vm.OverallMax.Value = 10;
				vm.Overall.Value = 4;
				vm.PartialMax.Value = 3;
				vm.Partial.Value = 3;
				vm.PrimaryText.Value = "Step 1";
				vm.SecondaryText.Value = "table A";
				// A CancelEnabled that returns false must disable the Cancel button, while Close
				// stays enabled.
				vm.CancelEnabled.Value = () => false;
				Ui.Pump();
				ProgressBar overall = Core<ProgressBar>( f, "ProgressOverall" ), partial = Core<ProgressBar>( f, "ProgressPartial" );
				Assert.Equal( new[] { 10, 4, 3, 3 }, new[] { overall.Maximum, overall.Value, partial.Maximum, partial.Value } );
				Assert.Equal( "Step 1", f.Controls.Find( "ProgressPrimaryText", true )[0].Text );
				Assert.Equal( "table A", f.Controls.Find( "ProgressSecondaryText", true )[0].Text );
				Assert.False( f.Controls.Find( "ProgressCancel", true )[0].Enabled );
				Assert.True( f.Controls.Find( "ProgressClose", true )[0].Enabled );
				// Closing calls the registered handler and resets the display: the overall bar
				// goes back to 0 and the primary text is cleared.
				Click( f, "ProgressClose" );
				Ui.Pump();
				Assert.True( closed );
				Assert.Equal( 0, overall.Value );
				Assert.Equal( "", f.Controls.Find( "ProgressPrimaryText", true )[0].Text );
				f.Hide();
			} );
		}
	}
}
