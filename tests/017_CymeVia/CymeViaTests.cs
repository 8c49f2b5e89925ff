/*
 * Tests CymeVia's WinForms binding. A TestForm whose controls are named after TestVm methods is
 * shown through the form manager, and values are checked in both directions; then button actions
 * and their exceptions, an OK/Cancel dialog, grid columns, tree check requests, combo items and a
 * plain button are exercised. All WinForms work is queued to the single thread of the Ui class,
 * and CymeVia's Main is initialized once, lazily, on that thread before the first test body runs.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using CymeVia;
using CymeVia.WinForms;
using Dependency;
using FLib;
using Xunit;
using FM = CymeVia.FormManager;

namespace Tests
{
	[CollectionDefinition("WinForms", DisableParallelization = true)]
	public class WinFormsCollection { }

	// All WinForms work of the tests runs on this one STA thread, which pumps messages between tests.
	static class Ui
	{
		static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
		static Ui()
		{
			// The loop waits up to 10 ms for a queued action and calls Application.DoEvents when
			// none arrives. The WindowsFormsSynchronizationContext is installed first so that work
			// posted back to this thread lands in the same loop, and IsBackground keeps the thread
			// from holding the process open.
			var t = new Thread(() => { SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext()); for (;;) { if (queue.TryTake(out var a, 10)) a(); else Application.DoEvents(); } }) { IsBackground = true };
			t.SetApartmentState(ApartmentState.STA);
			t.Start();
		}
		public static void Run(Action action)
		{
			Exception error = null;
			using (var done = new ManualResetEventSlim())
			{
				// Any exception is caught on the UI thread and stored, and done is set in finally
				// so the wait ends even when the action throws. ExceptionDispatchInfo then
				// rethrows it on the caller's thread with its original stack trace, so a failed
				// assert fails the test.
				queue.Add(() => { try { action(); } catch (Exception e) { error = e; } finally { done.Set(); } });
				done.Wait();
			}
			if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
		}
		/// <summary>
		/// Each round processes pending messages and then sleeps 10 ms, so Pump(20) gives queued UI
		/// work about 200 ms.
		/// </summary>
		public static void Pump(int times = 10) { for (int i = 0; i < times; i++) { Application.DoEvents(); Thread.Sleep(10); } }
	}

	public class TestVm : ViewModel
	{
		public readonly I<string> Text = new I<string>("a");
		public readonly I<bool> Check = new I<bool>(true);
		public readonly I<int> Num = new I<int>(500);
		public readonly I<Str[]> Items = new I<Str[]>(new Str[] { "x", "y" });
		public readonly I<string> Picked = new I<string>("Y");
		public int Clicks;
		public bool Throw;

		void vmText() { stdTextBox(() => Text.Value, t => Text.Value = t); }
		void vmCheck() { stdCheckBox(Check); }
		/// <summary>
		/// The bound maximum is 1000: the test writes 5000 into Num, the control shows 1000, and
		/// Num still holds 5000.
		/// </summary>
		void vmNum() { MAX(() => 1000); strNumericUpDown(Num); }
		/// <summary>
		/// Items are shown in upper case and a picked item is stored in upper case, so x and y
		/// appear as X and Y, and Picked starts out matching Y.
		/// </summary>
		void vmCombo() { stdDropDownList(() => Items.Value, s => s.ToString().ToUpper(), () => Picked.Value, s => Picked.Value = s.ToString().ToUpper()); }
		void vmButton() { ACTION(() => { Clicks++; if (Throw) throw new InvalidOperationException("boom"); }); }
		void vmOk() { OK_ACTION(() => true); }
		void vmCancel() { ACTION(() => { }); }
	}

	[AutoManagedForm]
	public class TestForm : AppForm
	{
		public readonly AppTextBox Text = new AppTextBox { Name = "vmText", Top = 0 };
		public readonly AppCheckBox Check = new AppCheckBox { Name = "vmCheck", Top = 30, Height = 25 };
		public readonly AppNumericUpDown Num = new AppNumericUpDown { Name = "vmNum", Top = 60 };
		public readonly AppComboBox Combo = new AppComboBox { Name = "vmCombo", Top = 90, Height = 25, DropDownStyle = ComboBoxStyle.DropDownList };
		public readonly AppButton Button = new AppButton { Name = "vmButton", Top = 120, Height = 25 };
		public TestForm()
		{
			Name = "TestForm";
			Controls.AddRange(new Control[] { Text, Check, Num, Combo, Button });
		}
	}

	[AutoManagedForm]
	public class TestDialog : AppForm
	{
		public readonly AppButton Ok = new AppButton { Name = "vmOk", DialogResult = DialogResult.OK, Height = 25 };
		public readonly AppButton Cancel = new AppButton { Name = "vmCancel", DialogResult = DialogResult.Cancel, Top = 30, Height = 25 };
		public TestDialog()
		{
			Name = "TestDialog";
			Controls.AddRange(new Control[] { Ok, Cancel });
		}
	}

	public class GridVm : ViewModel
	{
		public readonly I<string[]> Cols = new I<string[]>(new[] { "a", "b" });

		void gridCols() { TEXT((string c) => "H" + c); COLUMNS(() => Cols.Value); }
	}

	[Collection("WinForms")]
	public class CymeViaTests
	{
		/// <summary>
		/// Lazy runs Main.Initialize only once, on the UI thread, however many test instances are
		/// built; each constructor reads Value so that initialization comes before any test body.
		/// </summary>
		static readonly Lazy<bool> init = new Lazy<bool>(() => { Ui.Run(() => Main.Initialize(CymeVia.WinForms.FormManager.Initialize(), null)); return true; });

		public CymeViaTests() { _ = init.Value; }

		static T Core<T>(Control c) where T : Control { return c.Controls.OfType<T>().Single(); }

		static TestForm showForm() { var form = (TestForm)FM.ShowNonModal("vmText", "vmCombo"); Ui.Pump(); return form; }

		[Fact]
		public void ShownFormBindsControlsByNameBothWays()
		{
			Ui.Run(() =>
			{
				var form = showForm();
				Assert.True(form.Visible);
				var vm = Main.GetViewModelInstance<TestVm>();
				Assert.NotNull(vm);
				TextBox text = Core<TextBox>(form.Text);
				CheckBox check = Core<CheckBox>(form.Check);
				NumericUpDown num = Core<NumericUpDown>(form.Num);
				ComboBox combo = Core<ComboBox>(form.Combo);
				Assert.Equal("a", text.Text);
				Assert.True(check.Checked);
				Assert.Equal(500m, num.Value);
				Assert.Equal(new[] { "X", "Y" }, combo.Items.Cast<object>().Select(i => i.ToString()));
				Assert.Equal("Y", combo.Text);

				text.Text = "typed";
				check.Checked = false;
				num.Value = 700;
				// Control edits are read back from the view model at once, without pumping,
				// whereas the model changes below are checked only after Ui.Pump.
				combo.SelectedIndex = 0;
				Assert.Equal("typed", vm.Text.Value);
				Assert.False(vm.Check.Value);
				Assert.Equal(700, vm.Num.Value);
				Assert.Equal("X", vm.Picked.Value);

				vm.Text.Value = "model";
				vm.Check.Value = true;
				vm.Num.Value = 5000;
				vm.Items.Value = new Str[] { "p", "q", "r" };
				vm.Picked.Value = "R";
				Ui.Pump();
				Assert.Equal("model", text.Text);
				Assert.True(check.Checked);
				Assert.Equal(1000m, num.Value);
				Assert.Equal(new[] { "P", "Q", "R" }, combo.Items.Cast<object>().Select(i => i.ToString()));
				Assert.Equal("R", combo.Text);
				Assert.Equal(5000, vm.Num.Value);
				// Clearing the selection writes an empty string into Picked, and closing then
				// hides the form without disposing it.
				combo.SelectedIndex = -1;
				Assert.Equal("", vm.Picked.Value);
				form.Close();
				Ui.Pump();
				Assert.False(form.Visible);
				Assert.False(form.IsDisposed);
			});
		}

		[Fact]
		public void ButtonActionRunsAndCallbackExceptionReachesOnException()
		{
			Ui.Run(() =>
			{
				var form = showForm();
				var vm = Main.GetViewModelInstance<TestVm>();
				// The count is read first, so the assert holds whatever earlier clicks left in
				// Clicks.
				int clicks = vm.Clicks;
				form.Button.PerformClick();
				Assert.Equal(clicks + 1, vm.Clicks);

				Exception seen = null;
				Action<Exception> onException = e => seen = e;
				Main.OnException += onException;
				try
				{
					vm.Throw = true;
					// This click goes to the inner ButtonBase. The action's exception must arrive
					// through Main.OnException, because the test fails if it escapes PerformClick.
					Core<CymeVia.WinForms.ButtonBase>(form.Button).PerformClick();
				}
				finally { vm.Throw = false; Main.OnException -= onException; form.Hide(); }
				Assert.Equal("boom", Assert.IsType<InvalidOperationException>(seen).Message);
			});
		}

		/// <summary>
		/// This thread stays inside OkCancel until the dialog closes, so the click comes from a
		/// WinForms timer whose Tick runs during that wait. It checks every 50 ms for a visible
		/// TestDialog, stops itself before clicking so only one click is sent, and is disposed
		/// whether or not OkCancel throws.
		/// </summary>
		static bool okCancel(Func<TestDialog, AppButton> button)
		{
			var timer = new System.Windows.Forms.Timer { Interval = 50 };
			timer.Tick += (s, e) =>
			{
				var dialog = Application.OpenForms.OfType<TestDialog>().FirstOrDefault(f => f.Visible);
				if (dialog != null) { timer.Stop(); Core<CymeVia.WinForms.ButtonBase>(button(dialog)).PerformClick(); }
			};
			timer.Start();
			try { return FM.OkCancel("vmOk"); }
			finally { timer.Dispose(); }
		}

		[Fact]
		public void OkCancelReturnsTrueOnOkActionAndFalseOnCancel()
		{
			Ui.Run(() =>
			{
				Assert.True(okCancel(d => d.Ok));
				Assert.False(okCancel(d => d.Cancel));
			});
		}

		[Fact]
		public void GridKeepsItsColumnsWhenTheColumnListGrows()
		{
			Ui.Run(() =>
			{
				var vm = new GridVm();
				var grid = new AppDataGridView { Name = "gridCols" };
				var form = new AppForm(vm);
				form.Controls.Add(grid);
				form.Show();
				Ui.Pump();
				var core = Core<DataGridView>(grid);
				var first = core.Columns[0];
				vm.Cols.Value = new[] { "a", "b", "c" };
				Ui.Pump();
				form.Close();
				// Growing the list adds column c and retitles all three, while the first column
				// object is kept rather than rebuilt.
				Assert.Equal(new[] { "Ha", "Hb", "Hc" }, core.Columns.Cast<DataGridViewColumn>().Select(c => c.HeaderText));
				Assert.Same(first, core.Columns[0]);
			});
		}

		[Fact]
		public void TreeCheckBoxAsksDataForTheOppositeState()
		{
			Ui.Run(() =>
			{
				var tree = new AppTreeView();
				var requests = new System.Collections.Generic.List<bool>();
				var conf = tree.GetConfigurator();
				conf.IsChecked(o => true);
				conf.RequestCheckObject((object o, bool check) => requests.Add(check));
				conf.List(() => new object[] { "n" });
				using (var form = new Form())
				{
					form.Controls.Add(tree);
					form.Show();
					Ui.Pump();
					var node = Core<TreeView>(tree).Nodes[0];
					// IsChecked always returns true, so unchecking the node only asks
					// RequestCheckObject for false; the test checks that request, not the node's
					// state afterwards.
					Assert.True(node.Checked);
					node.Checked = false;
					Assert.Equal(new[] { false }, requests);
				}
			});
		}

		[Fact]
		public void ComboRemovedItemStopsFollowingItsText()
		{
			Ui.Run(() =>
			{
				var combo = new AppComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
				var text = new I<string>("x");
				var list = new I<object[]>(new object[] { "a", "b" });
				int asks = 0;
				var conf = combo.GetConfigurator();
				// Only item a's text comes from text.Value, and it shows as x, counting each time
				// it is asked; other items show their own string.
				conf.text((object o) => { if ((string)o != "a") return (string)o; asks++; return text.Value; });
				conf.List(() => list.Value);
				using (var form = new Form())
				{
					form.Controls.Add(combo);
					form.Show();
					Ui.Pump();
					var items = Core<ComboBox>(combo).Items;
					Assert.Equal(new[] { "x", "b" }, items.Cast<object>().Select(i => i.ToString()));
					list.Value = new object[] { "b" };
					Ui.Pump();
					Assert.Equal(new[] { "b" }, items.Cast<object>().Select(i => i.ToString()));
					int before = asks;
					text.Value = "y";
					Ui.Pump();
					// The removed item's guard is gone, so its text is not asked again (it would be put at index -1).
					Assert.Equal(before, asks);
				}
			});
		}

		[Fact]
		public void ButtonBaseWithoutSuppressHandlerClicks()
		{
			Ui.Run(() =>
			{
				int clicks = 0;
				using (var button = new CymeVia.WinForms.ButtonBase())
				{
					button.Click += (s, e) => clicks++;
					button.PerformClick();
				}
				Assert.Equal(1, clicks);
			});
		}
	}
}
