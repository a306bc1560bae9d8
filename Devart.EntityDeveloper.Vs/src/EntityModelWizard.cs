/*
 * Builds a three-panel WinForms dialog over a ContextModel and moves between the panels by
 * toggling their visibility. Leaving a page copies that page's inputs into the model before the
 * next page shows. If the import or an event handler throws there, the message appears in the
 * error label and the user stays on the page. Finish repeats the forward steps, so the leave logic
 * of every page runs, and then closes the dialog with OK.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using EntityDeveloper;
using EntityDeveloper.ConsoleApp;

namespace Devart.EntityDeveloper.Vs
{
	/// <summary>
	/// The model wizard: connection, model settings, data context. Leaving the connection page
	/// imports the database objects (no connection string: the model stays as it is); leaving the
	/// model settings and data context pages raises their events with the run's one
	/// WizardPageEventArgs. The buttons call Next, Back and Finish.
	/// </summary>
	class EntityModelWizard : Form
	{
		/// <summary>
		/// Created once with the model and passed to both events, so the package list survives from
		/// one page to the next.
		/// </summary>
		readonly WizardPageEventArgs pageArgs;
		/// <summary>
		/// Indexed by page number, in step with pages.
		/// </summary>
		readonly string[] titles = { "Database Connection", "Model Settings", "Data Context" };
		readonly Panel[] pages = new Panel[3];
		readonly Label titleLabel = new Label { Dock = DockStyle.Top, Height = 36, Padding = new Padding(8), Font = new Font(SystemFonts.DefaultFont, FontStyle.Bold) };
		readonly Label errorLabel = new Label { Dock = DockStyle.Bottom, Height = 36, Padding = new Padding(8), ForeColor = Color.DarkRed };
		readonly ComboBox providerBox = new ComboBox { Name = "provider", Width = 520 };
		readonly TextBox connectionBox = new TextBox { Name = "connection", Width = 520 };
		readonly TextBox contextClassBox = new TextBox { Name = "contextClass", Width = 520 };
		readonly TextBox namespaceBox = new TextBox { Name = "namespace", Width = 520 };
		readonly Button backButton = new Button { Text = "< Back" }, nextButton = new Button { Text = "Next >" };
		readonly Button finishButton = new Button { Text = "Finish" }, cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
		/// <summary>
		/// Index of the shown page, from 0 to 2; only ShowPage changes it.
		/// </summary>
		int page;

		public event WizardPageEventHandler ContextModelSpecificPageSwitching;
		public event WizardPageEventHandler DataContextPageSwitching;

		public EntityModelWizard(ContextModel model)
		{
			Model = model;
			pageArgs = new WizardPageEventArgs(model);
			Text = model.Descriptor.OrmDescription + " Model Wizard";
			ClientSize = new Size(560, 420);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = MinimizeBox = false;
			StartPosition = FormStartPosition.CenterScreen;
			CancelButton = cancelButton;

			// Offers the invariant names of the registered ADO.NET factories. The default
			// drop-down style still lets the user type any name.
			providerBox.Items.AddRange(DbProviderFactories.GetFactoryClasses().Rows.Cast<DataRow>().Select(r => r["InvariantName"]).ToArray());
			providerBox.Text = model.ProviderName;
			connectionBox.Text = model.ConnectionString;
			pages[0] = CreatePage(new Label { Text = "Provider:", AutoSize = true }, providerBox, new Label { Text = "Connection string:", AutoSize = true }, connectionBox);
			pages[1] = CreatePage(new PropertyGrid { SelectedObject = model.Settings, Width = 530, Height = 290 });
			pages[2] = CreatePage(new Label { Text = "Context class:", AutoSize = true }, contextClassBox, new Label { Text = "Namespace:", AutoSize = true }, namespaceBox);

			FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 40, FlowDirection = FlowDirection.RightToLeft, Padding = new Padding(6) };
			// The right-to-left flow puts Cancel at the right edge, so the buttons read Back,
			// Next, Finish, Cancel from left to right.
			buttons.Controls.AddRange(new Control[] { cancelButton, finishButton, nextButton, backButton });
			backButton.Click += (s, e) => Back();
			nextButton.Click += (s, e) => Next();
			finishButton.Click += (s, e) => Finish();
			Controls.AddRange(new Control[] { titleLabel, errorLabel, buttons });
			ShowPage(0);
		}

		public ContextModel Model { get; private set; }

		public bool Next()
		{
			// Fails on the last page, or when leaving the current page throws; the page then stays
			// as it is.
			if (page == pages.Length - 1 || !LeavePage())
				return false;
			ShowPage(page + 1);
			return true;
		}

		public bool Back()
		{
			// Going back skips LeavePage, so the current page's edits are not applied and no event
			// is raised.
			if (page == 0)
				return false;
			ShowPage(page - 1);
			return true;
		}

		public bool Finish()
		{
			// From page 0 this leaves pages 0 and 1 through Next and then leaves page 2 below. Any
			// failure stops the walk on that page.
			while (page < pages.Length - 1)
				if (!Next())
					return false;
			if (!LeavePage())
				return false;
			// Setting DialogResult closes the modal dialog, and this is the value ShowDialog
			// returns.
			DialogResult = DialogResult.OK;
			return true;
		}

		Panel CreatePage(params Control[] controls)
		{
			FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, Padding = new Padding(12) };
			panel.Controls.AddRange(controls);
			Controls.Add(panel);
			return panel;
		}

		void ShowPage(int index)
		{
			page = index;
			// The data context fields are reloaded from the model on every visit. Values set by
			// the import or by the handlers therefore show up, and edits abandoned with Back are
			// replaced.
			if (page == 2)
			{
				contextClassBox.Text = Model.ContextClass;
				namespaceBox.Text = Model.DefaultNamespace;
			}
			for (int i = 0; i < pages.Length; i++)
				pages[i].Visible = i == page;
			titleLabel.Text = titles[page];
			backButton.Enabled = page > 0;
			nextButton.Enabled = page < pages.Length - 1;
			finishButton.Enabled = page == pages.Length - 1;
		}

		bool LeavePage()
		{
			errorLabel.Text = "";
			try {
				if (page == 0)
				{
					Model.ProviderName = providerBox.Text;
					Model.ConnectionString = connectionBox.Text;
					if (!string.IsNullOrEmpty(Model.ConnectionString))
						CreateModelCommand.ImportDatabase(Model, null);
				}
				else if (page == 1)
				{
					// Going back and forth rebuilds the list.
					pageArgs.DataModelNuGetPackages.Clear();
					// Reset before the handler runs, so only the handler's current choice counts.
					pageArgs.AddNuGetPackages = false;
					ContextModelSpecificPageSwitching?.Invoke(this, pageArgs);
				}
				else
				{
					// The model is updated before the event is raised, so the handler sees the
					// typed values.
					Model.ContextClass = contextClassBox.Text;
					Model.DefaultNamespace = namespaceBox.Text;
					DataContextPageSwitching?.Invoke(this, pageArgs);
				}
				return true;
			} catch (Exception ex) {
				// The exception message becomes the page's error, and the caller gets false.
				errorLabel.Text = ex.Message;
				return false;
			}
		}
	}
}
