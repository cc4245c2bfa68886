/*
 * Extends the Sage 200 analysis code maintenance form once it is shown. It finds the hosting
 * control and its grids by name and adds an import button. When the hierarchy feature is enabled,
 * it also widens the form, adds a linked-code column to the codes grid, adds description and
 * linked-value columns to the values grid, and adds an export button. Edits in the added columns
 * are held in two pending dictionaries, and a field on the code or value is flagged dirty so the
 * form's own save runs. After a successful save, EndSave reconciles the pending edits and reloads
 * the hierarchy.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Sage.Accounting.Common;
using Sage.Common.Amendability;
using Sage.Common.Controls;
using Sage.ObjectStore;
using Draroro;
using Draroro.Sage200.Constants.SystemManager;
using Draroro.Sage200.Coordinators.SystemManager;
using Draroro.Sage200.Customisations.BusinessCentral;
using Draroro.Sage200.Customisations.PurchaseLedger;
using Draroro.Sage200.Data_Access.PersistentObjects.Extensions;
using Draroro.Sage200.Data_Access.Queries.Extensions;
using Draroro.Sage200.Forms.SystemManager;
using Draroro.Sage200.UI.Handlers.SystemManager;
using Draroro.Sage200.UI.Handlers.SystemManager.Mapping;
using Button = Sage.Common.Controls.Button;
using ComboBox = Sage.ObjectStore.Controls.ComboBox;
using Grid = Sage.ObjectStore.Controls.Grid;
using GridColumn = Sage.ObjectStore.Controls.GridColumn;
using MaskedTextBox = Sage.ObjectStore.Controls.MaskedTextBox;

namespace Draroro.Sage200.Customisations.SystemManager
{
	public class MaintainAnalysisCodes
	{
		/// <summary>
		/// Pixels added to the host form's width in SetupHierarchy. The result is capped at the
		/// width of the screen's working area.
		/// </summary>
		private const int ExtraWidth = 440;

		/// <summary>
		/// The Sage wrapper around the form. Its UnderlyingControl is the WinForms form, and its
		/// BeginSave and EndSave events carry the hierarchy save checks.
		/// </summary>
		private readonly AmendableForm amendableForm;

		private Form hostForm;

		/// <summary>
		/// Control found by name inside the host form. Every later control lookup searches below
		/// it, and GetCurrentCode reads a property from it by reflection.
		/// </summary>
		private Control maintainControl;

		/// <summary>
		/// Stays null unless the hierarchy setup found the codes grid. Many handlers assume it is
		/// set once HierarchyActive is true.
		/// </summary>
		private Grid codesGrid;

		private Grid valuesGrid;

		private Button importButton;

		private Button exportButton;

		/// <summary>
		/// Snapshot of the saved links and extended descriptions. Pending edits take precedence
		/// over it, and it is reloaded after each reconcile.
		/// </summary>
		private AnalysisCodeHierarchy hierarchy;

		private GridColumn linkedCodeColumn;

		private ComboBox linkedCodeComboBox;

		private GridColumn descriptionColumn;

		private MaskedTextBox descriptionTextBox;

		private GridColumn linkedValueColumn;

		private ComboBox linkedValueComboBox;

		/// <summary>
		/// Code whose values this class treats as shown in the values grid. It is updated on
		/// selection, import, export and end of save.
		/// </summary>
		private AnalysisCode selectedCode;

		/// <summary>
		/// Code linked as parent of selectedCode, recomputed by RefreshParentCode. When null, the
		/// linked-value column shows blank text and offers no choices.
		/// </summary>
		private AnalysisCode parentCode;

		/// <summary>
		/// Unsaved parent assignments, keyed by object reference rather than equality. A key with a
		/// null value means the parent was cleared; a missing key means the saved hierarchy
		/// applies.
		/// </summary>
		private readonly Dictionary<AnalysisCode, AnalysisCode> pendingCodeParents = new Dictionary<AnalysisCode, AnalysisCode>(AnalysisCodeHierarchy.ReferenceComparer<AnalysisCode>.Instance);

		/// <summary>
		/// Unsaved per-value edits, also reference-keyed. The DescriptionSet and ParentSet flags
		/// separate "set to empty" from "not touched".
		/// </summary>
		private readonly Dictionary<AnalysisCodeValue, AnalysisCodeHierarchy.PendingValue> pendingValues = new Dictionary<AnalysisCodeValue, AnalysisCodeHierarchy.PendingValue>(AnalysisCodeHierarchy.ReferenceComparer<AnalysisCodeValue>.Instance);

		/// <summary>
		/// The constructor only subscribes to Shown. All lookups and control changes wait until the
		/// form is displayed.
		/// </summary>
		public MaintainAnalysisCodes(AmendableForm Form)
		{
			amendableForm = Form;
			(((AmendableControl)amendableForm).UnderlyingControl as System.Windows.Forms.Form).Shown += OnFormShown;
		}

		/// <summary>
		/// Set true only as the last step of a completed SetupHierarchy. Import checks it to decide
		/// whether to pass hierarchy context.
		/// </summary>
		public bool HierarchyActive { get; private set; }

		public Grid CodesGrid
		{
			get
			{
				return codesGrid;
			}
		}

		public Grid ValuesGrid
		{
			get
			{
				return valuesGrid;
			}
		}

		/// <summary>
		/// This and the two following index properties return -1 when the hierarchy columns were
		/// never created.
		/// </summary>
		public int LinkedCodeColumnIndex
		{
			get
			{
				if (linkedCodeColumn != null)
				{
					return ((HeaderItem)linkedCodeColumn).Index;
				}
				return -1;
			}
		}

		public int DescriptionColumnIndex
		{
			get
			{
				if (descriptionColumn != null)
				{
					return ((HeaderItem)descriptionColumn).Index;
				}
				return -1;
			}
		}

		public int LinkedValueColumnIndex
		{
			get
			{
				if (linkedValueColumn != null)
				{
					return ((HeaderItem)linkedValueColumn).Index;
				}
				return -1;
			}
		}

		/// <summary>
		/// The caption changes with the parent code in RefreshParentCode. It is empty when the
		/// hierarchy column does not exist.
		/// </summary>
		public string LinkedValueCaption
		{
			get
			{
				if (linkedValueColumn != null)
				{
					return ((HeaderItem)linkedValueColumn).Caption;
				}
				return "";
			}
		}

		/// <summary>
		/// Counts of codes and values with unsaved hierarchy edits. Both return to zero after a
		/// reconcile.
		/// </summary>
		public int PendingCodeEdits => pendingCodeParents.Count;

		public int PendingValueEdits => pendingValues.Count;

		/// <summary>
		/// Returns silently, leaving the form unchanged, if the maintenance control, button panel,
		/// reference button or values grid is not found.
		/// </summary>
		private void OnFormShown(object Sender, EventArgs E)
		{
			try
			{
				hostForm = (((AmendableControl)amendableForm).UnderlyingControl as Form);
				maintainControl = FindControl(hostForm, ma.egt(127372));
				if (maintainControl == null)
				{
					return;
				}
				ButtonPanel buttonPanel = FindControl(maintainControl, ma.egt(127343)) as ButtonPanel;
				Button button = FindControl(maintainControl, ma.egt(127357)) as Button;
				valuesGrid = (FindControl(maintainControl, ma.egt(127250)) as Grid);
				if (buttonPanel == null || button == null || valuesGrid == null)
				{
					return;
				}
				// The new button copies font and size from the existing button and takes the next
				// tab index after it.
				importButton = new Button();
				((Control)importButton).Name = ma.egt(127263);
				((Control)importButton).Text = ma.egt(127276);
				importButton.ToolTipText = ma.egt(127174);
				((Control)importButton).Font = ((Control)button).Font;
				((Control)importButton).Size = ((Control)button).Size;
				((ButtonBase)importButton).UseVisualStyleBackColor = true;
				((Control)importButton).Click += OnImportClick;
				buttonPanel.Buttons.Add(importButton);
				((Control)importButton).TabIndex = ((Control)button).TabIndex + 1;
				// Reads a non-public instance field by reflection. If the field is absent or of
				// another type, the availability registration is skipped.
				AvailabilityExtender availabilityExtender = maintainControl.GetType().GetField(ma.egt(127220), BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(maintainControl) as AvailabilityExtender;
				if (availabilityExtender != null)
				{
					availabilityExtender.SetDetermineAvailability((Control)importButton, true);
					availabilityExtender.Reindicate();
				}
				// Hierarchy setup has its own catch, so a failure there still leaves the import
				// button working.
				try
				{
					SetupHierarchy(buttonPanel, button, availabilityExtender);
				}
				catch (Exception setupError)
				{
					Utils.Alert(setupError);
				}
			}
			catch (Exception error)
			{
				Utils.Alert(error);
			}
		}

		/// <summary>
		/// Requires a current code with a non-blank name. It imports into the collection bound to
		/// the grid when there is one, which can hold unsaved rows, and otherwise into the code's
		/// Values.
		/// </summary>
		private void OnImportClick(object Sender, EventArgs E)
		{
			try
			{
				AnalysisCode analysisCode = GetCurrentCode();
				if (analysisCode == null)
				{
					throw new DataException(ma.egt(127128));
				}
				if (string.IsNullOrWhiteSpace(analysisCode.Name))
				{
					throw new DataException(ma.egt(127044));
				}
				AnalysisCodeValueCollection analysisCodeValueCollection = ((List)valuesGrid).DataSource as AnalysisCodeValueCollection ?? analysisCode.Values;
				ImportAnalysisCodeValuesCoordinator.ValueImportContext valueImportContext = null;
				// Re-syncs selectedCode and parentCode first, so imported linked values are
				// checked against the current parent. Each applied row is then passed to
				// OnValueImported.
				if (HierarchyActive)
				{
					selectedCode = analysisCode;
					RefreshParentCode();
					valueImportContext = new ImportAnalysisCodeValuesCoordinator.ValueImportContext
					{
						ParentCode = parentCode,
						ParentValueExists = ((string text) => FindValue(parentCode, text) != null),
						Applied = OnValueImported
					};
				}
				using (ImportAnalysisCodeValuesForm importAnalysisCodeValuesForm = new ImportAnalysisCodeValuesForm(analysisCode, analysisCodeValueCollection, valueImportContext))
				{
					if (((Form)importAnalysisCodeValuesForm).ShowDialog() == DialogResult.OK)
					{
						((List)valuesGrid).RefreshContents();
						// Marks the code dirty so the form's save covers the imported hierarchy
						// edits, then redraws the added cells.
						if (HierarchyActive)
						{
							MarkFieldDirty(analysisCode, ma.egt(126995));
							RefreshValueRows();
						}
					}
				}
			}
			catch (Exception error)
			{
				Utils.Alert(error);
			}
		}

		/// <summary>
		/// Searches all descendants and returns the first control with the name. A null container
		/// gives null.
		/// </summary>
		private static Control FindControl(Control Container, string Name)
		{
			if (Container == null)
			{
				return null;
			}
			return Container.Controls.Find(Name, searchAllChildren: true).FirstOrDefault();
		}

		/// <summary>
		/// Reads a public or non-public property by reflection. The result is null if the property
		/// is missing or its value is not an AnalysisCode.
		/// </summary>
		private AnalysisCode GetCurrentCode()
		{
			return maintainControl.GetType().GetProperty(ma.egt(127011), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.GetValue(maintainControl) as AnalysisCode;
		}

		/// <summary>
		/// Makes no change if the feature is disabled or the codes grid is missing. Width example:
		/// a form 800 wide on a 1024-wide working area becomes Math.Min(1240, 1024) = 1024.
		/// </summary>
		private void SetupHierarchy(ButtonPanel Panel, Button ImportButton, AvailabilityExtender Availability)
		{
			if (!AnalysisCodeHierarchy.Enabled)
			{
				return;
			}
			codesGrid = (FindControl(maintainControl, ma.egt(127030)) as Grid);
			if (codesGrid == null)
			{
				return;
			}
			hierarchy = AnalysisCodeHierarchy.Load();
			Rectangle workingArea = Screen.FromControl(hostForm).WorkingArea;
			int maxWidth = workingArea.Width;
			hostForm.Width = Math.Min(hostForm.Width + ExtraWidth, maxWidth);
			linkedCodeComboBox = CreateComboBox();
			linkedCodeColumn = AddColumn(codesGrid, ma.egt(127965), 1, 170, linkedCodeComboBox, ma.egt(127976));
			descriptionTextBox = new MaskedTextBox();
			((TextBoxBase)descriptionTextBox).MaxLength = 255;
			// The description column is inserted at index 1 and the linked-value column at index
			// 2, so the description column sits directly before it.
			descriptionColumn = AddColumn(valuesGrid, ma.egt(127993), 1, 220, descriptionTextBox, ma.egt(127891));
			linkedValueComboBox = CreateComboBox();
			linkedValueColumn = AddColumn(valuesGrid, ma.egt(127915), 2, 200, linkedValueComboBox, ma.egt(127925));
			// Clears and resets each data source so the grids bind again with the added columns in
			// place.
			RebindGrid(valuesGrid);
			RebindGrid(codesGrid);
			// Every grid event runs through RunOnUiThread. Adding or removing a code rebuilds the
			// linked-code choices, while a plain refresh only redraws that row.
			codesGrid.ItemAdd += delegate(object s, ItemUpdateEventArgs e)
			{
				RunOnUiThread(codesGrid, delegate
				{
					RefreshCodeRow(e.Item);
					RefreshLinkedCodeChoices();
				});
			};
			codesGrid.ItemRefresh += delegate(object s, ItemUpdateEventArgs e)
			{
				RunOnUiThread(codesGrid, delegate
				{
					RefreshCodeRow(e.Item);
				});
			};
			codesGrid.ItemRemove += delegate
			{
				RunOnUiThread(codesGrid, RefreshLinkedCodeChoices);
			};
			codesGrid.DataSourceChanged += delegate
			{
				RunOnUiThread(codesGrid, RefreshCodeRows);
			};
			codesGrid.BeforeShowControl += OnCodesBeforeShowControl;
			codesGrid.ValueChanged += OnCodesValueChanged;
			codesGrid.SelectedIndexChanged += delegate(object s, ListItemEventArgs e)
			{
				RunOnUiThread(codesGrid, delegate
				{
					OnCodeSelected(e.Item);
				});
			};
			valuesGrid.ItemAdd += delegate(object s, ItemUpdateEventArgs e)
			{
				RunOnUiThread(valuesGrid, delegate
				{
					RefreshValueRow(e.Item);
				});
			};
			valuesGrid.ItemRefresh += delegate(object s, ItemUpdateEventArgs e)
			{
				RunOnUiThread(valuesGrid, delegate
				{
					RefreshValueRow(e.Item);
				});
			};
			valuesGrid.DataSourceChanged += delegate
			{
				RunOnUiThread(valuesGrid, RefreshValueRows);
			};
			valuesGrid.BeforeShowControl += OnValuesBeforeShowControl;
			valuesGrid.ValueChanged += OnValuesValueChanged;
			exportButton = new Button();
			((Control)exportButton).Name = ma.egt(127830);
			((Control)exportButton).Text = ma.egt(127851);
			exportButton.ToolTipText = ma.egt(127859);
			((Control)exportButton).Font = ((Control)ImportButton).Font;
			((Control)exportButton).Size = ((Control)ImportButton).Size;
			((ButtonBase)exportButton).UseVisualStyleBackColor = true;
			((Control)exportButton).Click += OnExportClick;
			Panel.Buttons.Add(exportButton);
			((Control)exportButton).TabIndex = ((Control)importButton).TabIndex + 1;
			if (Availability != null)
			{
				Availability.SetDetermineAvailability((Control)exportButton, true);
				Availability.Reindicate();
			}
			// The save hooks are attached only when the hierarchy is active, so pending edits only
			// exist in that case.
			amendableForm.BeginSave += OnBeginSave;
			amendableForm.EndSave += OnEndSave;
			// Set before the initial refreshes, after all columns, handlers and buttons exist.
			HierarchyActive = true;
			RefreshLinkedCodeChoices();
			RefreshCodeRows();
			selectedCode = GetCurrentCode();
			RefreshParentCode();
		}

		/// <summary>
		/// Does nothing when no data source is bound.
		/// </summary>
		private static void RebindGrid(Grid Grid)
		{
			object dataSource = ((List)Grid).DataSource;
			if (dataSource == null)
			{
				return;
			}
			((List)Grid).DataSource = null;
			((List)Grid).DataSource = dataSource;
		}

		private static ComboBox CreateComboBox()
		{
			return new ComboBox
			{
				DropDownStyle = ComboBoxStyle.DropDownList
			};
		}

		/// <summary>
		/// An Index outside the current column range appends the column instead. The editor is
		/// added to the grid's controls and bound to the column; Sage.Common.Controls combo boxes
		/// also get ContainedControlMember.
		/// </summary>
		private static GridColumn AddColumn(Grid Grid, string Caption, int Index, int Width, Control Editor, string MementoName)
		{
			GridColumn gridColumn = new GridColumn();
			((HeaderItem)gridColumn).Caption = Caption;
			((HeaderItem)gridColumn).Width = Width;
			((ListColumn)gridColumn).AutoSize = false;
			((ListColumn)gridColumn).Sortable = false;
			((HeaderItem)gridColumn).Alignment = default(CaptionAlignment);
			((ListColumn)gridColumn).ContentAlignment = ContentAlignment.MiddleLeft;
			((ListColumn)gridColumn).SavedMementoName = MementoName;
			if (Index >= 0 && Index < Grid.Columns.Count)
			{
				Grid.Columns.Insert(Index, gridColumn);
			}
			else
			{
				Grid.Columns.Add(gridColumn);
			}
			if (Editor != null)
			{
				((Control)Grid).Controls.Add(Editor);
				gridColumn.Control = Editor;
				gridColumn.ControlMember = ma.egt(127727);
				if (Editor is Sage.Common.Controls.ComboBox)
				{
					gridColumn.ContainedControlMember = ma.egt(127727);
				}
			}
			return gridColumn;
		}

		/// <summary>
		/// Skips disposed targets. Off the UI thread the work is queued with BeginInvoke, and
		/// errors inside it are logged. InvalidOperationException, which BeginInvoke raises when
		/// the control has no handle, is swallowed.
		/// </summary>
		private static void RunOnUiThread(Control Target, Action Work)
		{
			try
			{
				if (Target.IsDisposed)
				{
					return;
				}
				if (Target.InvokeRequired)
				{
					Target.BeginInvoke((Action)delegate
					{
						try
						{
							Work();
						}
						catch (Exception workError)
						{
							Log.Error(ma.egt(115402) + workError.Message);
						}
					});
				}
				else
				{
					Work();
				}
			}
			catch (InvalidOperationException)
			{
			}
			catch (Exception ex)
			{
				Log.Error(ma.egt(129049) + ex.Message);
			}
		}

		/// <summary>
		/// Null when there is no codes grid or its data source is not an AnalysisCodeCollection.
		/// </summary>
		private AnalysisCodeCollection GetCodeCollection()
		{
			if (codesGrid != null)
			{
				return ((List)codesGrid).DataSource as AnalysisCodeCollection;
			}
			return null;
		}

		/// <summary>
		/// Copies the bound codes into a new list, which is empty when nothing is bound.
		/// </summary>
		private List<AnalysisCode> GetCodes()
		{
			List<AnalysisCode> list = new List<AnalysisCode>();
			AnalysisCodeCollection analysisCodeCollection = GetCodeCollection();
			if (analysisCodeCollection != null)
			{
				foreach (AnalysisCode item in analysisCodeCollection)
				{
					list.Add(item);
				}
			}
			return list;
		}

		/// <summary>
		/// A key of 0 means no code and returns null without searching.
		/// </summary>
		private AnalysisCode FindCodeByKey(long Key)
		{
			if (Key == 0L)
			{
				return null;
			}
			return GetCodes().FirstOrDefault((AnalysisCode c) => AnalysisCodeHierarchy.Key(c) == Key);
		}

		/// <summary>
		/// Case-insensitive match where the first one wins. For example, with codes "Dept" and
		/// "DEPT", "dept" finds whichever comes first.
		/// </summary>
		private AnalysisCode FindCodeByName(string Name)
		{
			if (string.IsNullOrEmpty(Name))
			{
				return null;
			}
			return GetCodes().FirstOrDefault((AnalysisCode c) => string.Equals(c.Name, Name, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// A pending entry wins even when its value is null, so a cleared parent stays cleared
		/// before saving. Otherwise the saved parent key is looked up among the grid's codes, so a
		/// parent that is not in the grid gives null.
		/// </summary>
		private AnalysisCode GetParentCode(AnalysisCode Code)
		{
			if (Code == null)
			{
				return null;
			}
			if (pendingCodeParents.TryGetValue(Code, out var value))
			{
				return value;
			}
			return FindCodeByKey(hierarchy.ParentCodeKey(AnalysisCodeHierarchy.Key(Code)));
		}

		/// <summary>
		/// Walks upward from Code itself, so IsAncestor(X, X) is true. Example: with A→B→C,
		/// IsAncestor(C, A) visits A, B, then C and returns true. After 100 steps it stops and
		/// returns false, which ends a cyclic chain.
		/// </summary>
		private bool IsAncestor(AnalysisCode Ancestor, AnalysisCode Code)
		{
			int steps = 0;
			for (AnalysisCode analysisCode = Code; analysisCode != null; analysisCode = GetParentCode(analysisCode))
			{
				if (steps++ >= 100)
				{
					break;
				}
				if (analysisCode == Ancestor)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Trims only the search text, not the stored values. It compares case-insensitively
		/// against the code's Values collection, not against the grid.
		/// </summary>
		private static AnalysisCodeValue FindValue(AnalysisCode Code, string ValueText)
		{
			if (Code == null || string.IsNullOrEmpty(ValueText))
			{
				return null;
			}
			foreach (AnalysisCodeValue value in Code.Values)
			{
				if (string.Equals(value.Value, ValueText.Trim(), StringComparison.OrdinalIgnoreCase))
				{
					return value;
				}
			}
			return null;
		}

		/// <summary>
		/// Creates and stores an empty pending entry on first use, so every caller leaves an entry
		/// behind.
		/// </summary>
		private AnalysisCodeHierarchy.PendingValue GetPendingValue(AnalysisCodeValue Value)
		{
			if (!pendingValues.TryGetValue(Value, out var value))
			{
				value = new AnalysisCodeHierarchy.PendingValue();
				pendingValues.Add(Value, value);
			}
			return value;
		}

		/// <summary>
		/// A pending description set to empty still overrides the saved description.
		/// </summary>
		private string GetDescription(AnalysisCodeValue Value)
		{
			if (pendingValues.TryGetValue(Value, out var value) && value.DescriptionSet)
			{
				return value.Description ?? "";
			}
			return hierarchy.ExtendedDescription(AnalysisCodeHierarchy.Key(Value));
		}

		/// <summary>
		/// Always blank when the selected code has no parent, even if a pending link exists. A
		/// pending parent of null also shows as blank.
		/// </summary>
		private string GetLinkedValueText(AnalysisCodeValue Value)
		{
			if (parentCode == null)
			{
				return "";
			}
			if (pendingValues.TryGetValue(Value, out var value) && value.ParentSet)
			{
				return value.Parent?.Value ?? "";
			}
			return hierarchy.ValueText(parentCode, hierarchy.ParentValueKey(AnalysisCodeHierarchy.Key(Value)));
		}

		/// <summary>
		/// Falls back to column 0 when no column has the matching display member.
		/// </summary>
		private int GetNameColumnIndex()
		{
			GridColumn gridColumn = codesGrid.Columns.Cast<GridColumn>().FirstOrDefault((GridColumn c) => ((ListColumn)c).DisplayMember == ma.egt(115516));
			if (gridColumn != null)
			{
				return ((HeaderItem)gridColumn).Index;
			}
			return 0;
		}

		/// <summary>
		/// Silently ignores a null row or an index outside the row's cells. It assigns only when
		/// the text differs, and a non-string value is always replaced.
		/// </summary>
		private static void SetCellText(ListItem Item, int Index, string Text)
		{
			if (Item == null)
			{
				return;
			}
			if (Index < 0)
			{
				return;
			}
			if (Index < Item.SubItems.Count)
			{
				ListSubItem listSubItem = Item.SubItems[Index];
				if (!string.Equals(listSubItem.Value as string, Text))
				{
					listSubItem.Value = Text;
				}
			}
		}

		/// <summary>
		/// Shows the placeholder text when the code has no parent, otherwise the parent's name.
		/// </summary>
		private void RefreshCodeRow(ListItem Item)
		{
			object obj = null;
			if (Item != null)
			{
				obj = Item.DataSource;
			}
			AnalysisCode analysisCode = obj as AnalysisCode;
			if (analysisCode != null)
			{
				AnalysisCode linkedCode = GetParentCode(analysisCode);
				SetCellText(Item, ((HeaderItem)linkedCodeColumn).Index, (linkedCode == null) ? ma.egt(129941) : linkedCode.Name);
			}
		}

		private void RefreshCodeRows()
		{
			if (codesGrid == null)
			{
				return;
			}
			for (int i = 0; i < ((List)codesGrid).Items.Count; i++)
			{
				ListItem item = ((List)codesGrid).Items[i];
				RefreshCodeRow(item);
			}
			((Control)codesGrid).Invalidate();
		}

		/// <summary>
		/// Rebuilds the choices as the placeholder followed by the non-empty names in sorted order.
		/// The editor's previous text is restored if it had any.
		/// </summary>
		private void RefreshLinkedCodeChoices()
		{
			if (linkedCodeComboBox == null)
			{
				return;
			}
			string text = ((Control)linkedCodeComboBox).Text;
			((System.Windows.Forms.ComboBox)linkedCodeComboBox).Items.Clear();
			((System.Windows.Forms.ComboBox)linkedCodeComboBox).Items.Add(ma.egt(129962));
			IEnumerable<string> enumerable = from c in GetCodes()
				where !string.IsNullOrEmpty(c.Name)
				orderby c.Name
				select c.Name;
			foreach (string item in enumerable)
			{
				((System.Windows.Forms.ComboBox)linkedCodeComboBox).Items.Add(item);
			}
			if (!string.IsNullOrEmpty(text))
			{
				((Control)linkedCodeComboBox).Text = text;
			}
		}

		/// <summary>
		/// Rebuilds the choices on every edit of the linked-code cell. It leaves out the row's own
		/// code and every code whose chain leads up to it, so the dropdown cannot offer a cycle.
		/// SetCodeParent checks this again.
		/// </summary>
		private void OnCodesBeforeShowControl(object Sender, BeforeShowControlEventArgs E)
		{
			try
			{
				if (E.SubItem == null)
				{
					return;
				}
				if (E.SubItem.Index != ((HeaderItem)linkedCodeColumn).Index)
				{
					return;
				}
				AnalysisCode analysisCode = E.SubItem.ListItem.DataSource as AnalysisCode;
				((System.Windows.Forms.ComboBox)linkedCodeComboBox).Items.Clear();
				((System.Windows.Forms.ComboBox)linkedCodeComboBox).Items.Add(ma.egt(129971));
				IEnumerable<AnalysisCode> enumerable = from c in GetCodes()
					where !string.IsNullOrEmpty(c.Name)
					orderby c.Name
					select c;
				foreach (AnalysisCode item in enumerable)
				{
					if (item != analysisCode && !IsAncestor(analysisCode, item))
					{
						((System.Windows.Forms.ComboBox)linkedCodeComboBox).Items.Add(item.Name);
					}
				}
				E.Control = (Control)linkedCodeComboBox;
			}
			catch (Exception ex)
			{
				Log.Error(ma.egt(129972) + ex.Message);
			}
		}

		/// <summary>
		/// For a linked-code edit, an error message from SetCodeParent cancels the change and is
		/// shown. A rename changes the dropdown choices and the linked text in other rows, and it
		/// also changes the caption when the renamed code is the current parent.
		/// </summary>
		private void OnCodesValueChanged(object Sender, ListItemCancelEventArgs E, object OldValue)
		{
			try
			{
				if (E.Item < 0)
				{
					return;
				}
				if (E.Item >= ((List)codesGrid).Items.Count)
				{
					return;
				}
				ListItem listItem = ((List)codesGrid).Items[E.Item];
				AnalysisCode analysisCode = listItem.DataSource as AnalysisCode;
				if (analysisCode == null)
				{
					return;
				}
				if (E.SubItem == ((HeaderItem)linkedCodeColumn).Index)
				{
					string text = SetCodeParent(analysisCode, listItem.SubItems[E.SubItem].Value as string);
					if (text != null)
					{
						((CancelEventArgs)E).Cancel = true;
						Utils.Alert(new DataException(text));
					}
				}
				else if (E.SubItem == GetNameColumnIndex())
				{
					RefreshLinkedCodeChoices();
					RefreshCodeRows();
					if (analysisCode == parentCode)
					{
						RefreshParentCode();
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error(ma.egt(129910) + ex.Message);
			}
		}

		/// <summary>
		/// Returns null on success or an error message. Blank text or the placeholder clears the
		/// parent. Example: if A is the parent of B, setting A's parent to B fails because
		/// IsAncestor(A, B) walks from B to A.
		/// </summary>
		private string SetCodeParent(AnalysisCode Code, string ParentName)
		{
			string text = (ParentName ?? "").Trim();
			AnalysisCode analysisCode;
			if (text.Length == 0 || text == ma.egt(129769))
			{
				analysisCode = null;
			}
			else
			{
				analysisCode = FindCodeByName(text);
			}
			AnalysisCode newParent = analysisCode;
			if (text.Length > 0 && text != ma.egt(129769) && newParent == null)
			{
				return ma.egt(129693) + text + ma.egt(129625);
			}
			if (newParent != null && newParent == Code)
			{
				return ma.egt(129630);
			}
			if (newParent != null && IsAncestor(Code, newParent))
			{
				return ma.egt(129545) + Code.Name + ma.egt(129551) + newParent.Name + ma.egt(129585);
			}
			// Records the link as pending and marks a field dirty so the form's save runs. The
			// change reaches storage only through the reconcile after the save.
			pendingCodeParents[Code] = newParent;
			MarkFieldDirty(Code, ma.egt(116173));
			if (Code == selectedCode)
			{
				RefreshParentCode();
			}
			RefreshCodeRows();
			return null;
		}

		/// <summary>
		/// An index outside the rows falls back to the current code read by reflection.
		/// </summary>
		private void OnCodeSelected(int Index)
		{
			selectedCode = ((Index >= 0 && Index < ((List)codesGrid).Items.Count) ? (((List)codesGrid).Items[Index].DataSource as AnalysisCode) : GetCurrentCode());
			RefreshParentCode();
		}

		/// <summary>
		/// Does nothing before hierarchy setup. It recomputes parentCode, the column caption and
		/// the sorted non-empty choices from the parent's saved Values, then redraws every value
		/// row.
		/// </summary>
		private void RefreshParentCode()
		{
			if (linkedValueColumn == null)
			{
				return;
			}
			parentCode = GetParentCode(selectedCode);
			((HeaderItem)linkedValueColumn).Caption = ((parentCode != null) ? (ma.egt(115855) + parentCode.Name + ma.egt(115875)) : ma.egt(115872));
			((System.Windows.Forms.ComboBox)linkedValueComboBox).Items.Clear();
			if (parentCode != null)
			{
				List<string> list = new List<string>();
				foreach (AnalysisCodeValue value in parentCode.Values)
				{
					if (!string.IsNullOrEmpty(value.Value))
					{
						list.Add(value.Value);
					}
				}
				IEnumerable<string> enumerable = list.OrderBy((string n) => n);
				foreach (string item in enumerable)
				{
					((System.Windows.Forms.ComboBox)linkedValueComboBox).Items.Add(item);
				}
			}
			RefreshValueRows();
			((Control)valuesGrid).Invalidate();
		}

		private void RefreshValueRow(ListItem Item)
		{
			object obj = null;
			if (Item != null)
			{
				obj = Item.DataSource;
			}
			if (!(obj is AnalysisCodeValue analysisCodeValue))
			{
				return;
			}
			SetCellText(Item, ((HeaderItem)descriptionColumn).Index, GetDescription(analysisCodeValue));
			SetCellText(Item, ((HeaderItem)linkedValueColumn).Index, GetLinkedValueText(analysisCodeValue));
		}

		private void RefreshValueRows()
		{
			if (valuesGrid == null)
			{
				return;
			}
			for (int i = 0; i < ((List)valuesGrid).Items.Count; i++)
			{
				ListItem item = ((List)valuesGrid).Items[i];
				RefreshValueRow(item);
			}
			((Control)valuesGrid).Invalidate();
		}

		/// <summary>
		/// Supplies editors only for the two added columns. Other columns keep the grid's default
		/// editing.
		/// </summary>
		private void OnValuesBeforeShowControl(object Sender, BeforeShowControlEventArgs E)
		{
			try
			{
				if (E.SubItem == null)
				{
					return;
				}
				int index = E.SubItem.Index;
				if (index == ((HeaderItem)descriptionColumn).Index)
				{
					E.Control = (Control)descriptionTextBox;
					return;
				}
				if (E.SubItem.Index == ((HeaderItem)linkedValueColumn).Index)
				{
					E.Control = (Control)linkedValueComboBox;
				}
			}
			catch (Exception ex)
			{
				Log.Error(ma.egt(115778) + ex.Message);
			}
		}

		/// <summary>
		/// Cell text is trimmed and null becomes empty before it is recorded as a pending edit.
		/// </summary>
		private void OnValuesValueChanged(object Sender, ListItemCancelEventArgs E, object OldValue)
		{
			try
			{
				if (E.Item < 0)
				{
					return;
				}
				if (E.Item >= ((List)valuesGrid).Items.Count)
				{
					return;
				}
				ListItem listItem = ((List)valuesGrid).Items[E.Item];
				if (!(listItem.DataSource is AnalysisCodeValue analysisCodeValue))
				{
					return;
				}
				string text = ((listItem.SubItems[E.SubItem].Value as string) ?? "").Trim();
				if (E.SubItem == ((HeaderItem)descriptionColumn).Index)
				{
					SetValueDescription(analysisCodeValue, text);
				}
				else if (E.SubItem == ((HeaderItem)linkedValueColumn).Index)
				{
					SetValueParent(analysisCodeValue, text);
				}
			}
			catch (Exception ex)
			{
				Log.Error(ma.egt(115715) + ex.Message);
			}
		}

		/// <summary>
		/// Stores null as empty and sets the flag, so clearing a description is recorded rather
		/// than treated as untouched.
		/// </summary>
		private void SetValueDescription(AnalysisCodeValue Value, string Description)
		{
			AnalysisCodeHierarchy.PendingValue pendingValue = GetPendingValue(Value);
			pendingValue.Description = Description ?? "";
			pendingValue.DescriptionSet = true;
			MarkValueDirty(Value);
		}

		/// <summary>
		/// Empty text clears the parent. Text matching no value of the current parent also ends up
		/// as a null Parent with ParentSet true.
		/// </summary>
		private void SetValueParent(AnalysisCodeValue Value, string ParentValueText)
		{
			AnalysisCodeHierarchy.PendingValue pendingValue = GetPendingValue(Value);
			pendingValue.Parent = (string.IsNullOrEmpty(ParentValueText) ? null : FindValue(parentCode, ParentValueText));
			pendingValue.ParentSet = true;
			MarkValueDirty(Value);
		}

		/// <summary>
		/// Flags the value and the selected code, so the form's save includes the change.
		/// </summary>
		private void MarkValueDirty(AnalysisCodeValue Value)
		{
			MarkFieldDirty(Value, ma.egt(116628));
			if (selectedCode != null)
			{
				MarkFieldDirty(selectedCode, ma.egt(116642));
			}
		}

		/// <summary>
		/// Marks the whole object dirty when the named field does not exist.
		/// </summary>
		private static void MarkFieldDirty(Sage.Common.DataAccess.PersistableBusinessObject Target, string FieldName)
		{
			Sage.ObjectStore.Field field = ((Sage.Common.DataAccess.BusinessObject)Target).Fields[FieldName];
			if (field != null)
			{
				field.IsDirty = true;
			}
			else
			{
				((Sage.Common.DataAccess.BusinessObject)Target).IsDirty = true;
			}
		}

		/// <summary>
		/// Linked values are ignored when the selected code has no parent, and rows without a
		/// description leave the description untouched.
		/// </summary>
		private void OnValueImported(AnalysisCodeValue Value, ImportAnalysisCodeValuesCoordinator.ValueRow Row)
		{
			if (Value == null || Row == null)
			{
				return;
			}
			if (Row.HasDescription)
			{
				SetValueDescription(Value, Row.Description);
			}
			if (Row.HasLinkedValue && parentCode != null)
			{
				SetValueParent(Value, Row.LinkedValue);
			}
		}

		/// <summary>
		/// Syncs the selection first so the exported linked text matches the current parent. A
		/// cancelled dialog writes nothing; after writing, the containing folder is opened.
		/// </summary>
		private void OnExportClick(object Sender, EventArgs E)
		{
			try
			{
				AnalysisCode analysisCode = GetCurrentCode();
				if (analysisCode == null)
				{
					throw new DataException(ma.egt(116658));
				}
				selectedCode = analysisCode;
				RefreshParentCode();
				using (SaveFileDialog saveFileDialog = new SaveFileDialog())
				{
					saveFileDialog.DefaultExt = ma.egt(116574);
					saveFileDialog.Filter = ma.egt(116578);
					saveFileDialog.FileName = SafeFileName(analysisCode.Name) + ma.egt(116594);
					if (saveFileDialog.ShowDialog() != DialogResult.OK)
					{
						return;
					}
					AnalysisCodeHierarchy.Export(saveFileDialog.FileName, ExportRows(analysisCode));
					Process.Start(Path.GetDirectoryName(saveFileDialog.FileName));
				}
			}
			catch (Exception ex)
			{
				Utils.Alert(ex);
			}
		}

		/// <summary>
		/// The grid's collection, which can hold unsaved rows, is used only for the selected code;
		/// other codes use Code.Values. Empty values are skipped, and pending descriptions and
		/// links are included.
		/// </summary>
		public List<AnalysisCodeHierarchy.ExportRow> ExportRows(AnalysisCode Code)
		{
			List<AnalysisCodeHierarchy.ExportRow> list = new List<AnalysisCodeHierarchy.ExportRow>();
			PersistentObjectCollection values = (Code == selectedCode) ? (((List)valuesGrid).DataSource as AnalysisCodeValueCollection) : null;
			if (values == null)
			{
				values = Code.Values;
			}
			foreach (AnalysisCodeValue analysisCodeValue in values)
			{
				if (!string.IsNullOrEmpty(analysisCodeValue.Value))
				{
					AnalysisCodeHierarchy.ExportRow item = new AnalysisCodeHierarchy.ExportRow
					{
						Value = analysisCodeValue.Value,
						ExtendedDescription = GetDescription(analysisCodeValue),
						LinkedValue = GetLinkedValueText(analysisCodeValue),
						IsDefault = analysisCodeValue.IsDefault
					};
					list.Add(item);
				}
			}
			return list;
		}

		/// <summary>
		/// Replaces each invalid file-name character with an underscore, so "A/B" becomes "A_B" on
		/// Windows. Empty or null input gives a fixed fallback name.
		/// </summary>
		private static string SafeFileName(string Name)
		{
			StringBuilder stringBuilder = new StringBuilder();
			string text = Name ?? "";
			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				stringBuilder.Append((Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));
			}
			if (stringBuilder.Length <= 0)
			{
				return ma.egt(116506);
			}
			return stringBuilder.ToString();
		}

		/// <summary>
		/// Does nothing if the save is already cancelled. It rejects the save when a code still in
		/// the grid has a pending parent that is no longer there, then alerts and cancels.
		/// </summary>
		private void OnBeginSave(object Sender, CancelEventArgs E)
		{
			try
			{
				if (E.Cancel)
				{
					return;
				}
				List<AnalysisCode> list = GetCodes();
				foreach (KeyValuePair<AnalysisCode, AnalysisCode> item in pendingCodeParents)
				{
					if (item.Value != null && list.Contains(item.Key) && !list.Contains(item.Value))
					{
						throw new DataException(ma.egt(116316) + item.Key.Name + ma.egt(116225) + item.Value.Name + ma.egt(116240));
					}
				}
			}
			catch (Exception ex)
			{
				Utils.Alert(ex);
				E.Cancel = true;
			}
		}

		/// <summary>
		/// Runs only after a successful save. If Reconcile throws, the pending edits are kept
		/// because the clears are never reached. Otherwise its summary is logged, the hierarchy is
		/// reloaded and the views are refreshed.
		/// </summary>
		private void OnEndSave(bool Saved)
		{
			if (!Saved)
			{
				return;
			}
			try
			{
				string text = AnalysisCodeHierarchy.Reconcile(GetCodeCollection(), pendingCodeParents, pendingValues);
				string message = ma.egt(115173) + text;
				Log.Info(message);
				pendingCodeParents.Clear();
				pendingValues.Clear();
				hierarchy = AnalysisCodeHierarchy.Load();
				RefreshCodeRows();
				selectedCode = GetCurrentCode();
				RefreshParentCode();
			}
			catch (Exception ex)
			{
				Utils.Alert(ex);
			}
		}

		/// <summary>
		/// Test hook. It selects the first row whose name matches case-insensitively and runs the
		/// same selection path as the grid.
		/// </summary>
		public bool TestSelectCode(string Name)
		{
			for (int i = 0; i < ((List)codesGrid).Items.Count; i++)
			{
				AnalysisCode analysisCode = ((List)codesGrid).Items[i].DataSource as AnalysisCode;
				if (analysisCode != null && string.Equals(analysisCode.Name, Name, StringComparison.OrdinalIgnoreCase))
				{
					((List)codesGrid).Items[i].Selected = true;
					((List)codesGrid).Items[i].Focused = true;
					OnCodeSelected(i);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Returns null when no code matches, or a marker string when the row has no linked-code
		/// cell.
		/// </summary>
		public string TestLinkedCodeText(string Name)
		{
			for (int i = 0; i < ((List)codesGrid).Items.Count; i++)
			{
				AnalysisCode analysisCode = ((List)codesGrid).Items[i].DataSource as AnalysisCode;
				if (analysisCode != null && string.Equals(analysisCode.Name, Name, StringComparison.OrdinalIgnoreCase))
				{
					if (((List)codesGrid).Items[i].SubItems.Count <= ((HeaderItem)linkedCodeColumn).Index)
					{
						return ma.egt(115123);
					}
					return ((List)codesGrid).Items[i].SubItems[((HeaderItem)linkedCodeColumn).Index].Value as string;
				}
			}
			return null;
		}

		/// <summary>
		/// Goes through the same validation as an edit in the grid.
		/// </summary>
		public string TestSetCodeParent(string Name, string ParentName)
		{
			AnalysisCode analysisCode = FindCodeByName(Name);
			if (analysisCode == null)
			{
				return ma.egt(115022) + Name + ma.egt(114996);
			}
			return SetCodeParent(analysisCode, ParentName);
		}

		/// <summary>
		/// Reports the description and linked-value cell text of the first matching row. A marker
		/// string stands in for a missing cell.
		/// </summary>
		public string TestValueCells(string ValueText)
		{
			for (int i = 0; i < ((List)valuesGrid).Items.Count; i++)
			{
				AnalysisCodeValue analysisCodeValue = ((List)valuesGrid).Items[i].DataSource as AnalysisCodeValue;
				if (analysisCodeValue != null && string.Equals(analysisCodeValue.Value, ValueText, StringComparison.OrdinalIgnoreCase))
				{
					ListItem row = ((List)valuesGrid).Items[i];
					string text = ((row.SubItems.Count > ((HeaderItem)descriptionColumn).Index) ? (row.SubItems[((HeaderItem)descriptionColumn).Index].Value as string) : ma.egt(114910));
					string linked = ((row.SubItems.Count <= ((HeaderItem)linkedValueColumn).Index) ? ma.egt(114910) : (row.SubItems[((HeaderItem)linkedValueColumn).Index].Value as string));
					return ma.egt(114873) + text + ma.egt(114745) + linked + ma.egt(115662);
				}
			}
			return null;
		}

		/// <summary>
		/// A null Description or LinkedValueText leaves that part untouched, and an empty link
		/// clears it. The description is recorded before the link is checked, so a rejected link
		/// still leaves the description pending.
		/// </summary>
		public string TestSetValue(string ValueText, string Description, string LinkedValueText)
		{
			AnalysisCodeValueCollection analysisCodeValueCollection = ((List)valuesGrid).DataSource as AnalysisCodeValueCollection;
			if (analysisCodeValueCollection == null)
			{
				return ma.egt(115700);
			}
			AnalysisCodeValue analysisCodeValue = null;
			foreach (AnalysisCodeValue item in analysisCodeValueCollection)
			{
				if (string.Equals(item.Value, ValueText, StringComparison.OrdinalIgnoreCase))
				{
					analysisCodeValue = item;
					break;
				}
			}
			if (analysisCodeValue == null)
			{
				return ma.egt(115615) + ValueText + ma.egt(115547);
			}
			if (Description != null)
			{
				SetValueDescription(analysisCodeValue, Description);
			}
			if (LinkedValueText != null)
			{
				if (LinkedValueText.Length > 0 && FindValue(parentCode, LinkedValueText) == null)
				{
					return ma.egt(115468) + LinkedValueText + ma.egt(115474);
				}
				SetValueParent(analysisCodeValue, LinkedValueText);
			}
			RefreshValueRows();
			return null;
		}

		/// <summary>
		/// False when no code collection is bound.
		/// </summary>
		public bool TestIsDirty()
		{
			return GetCodeCollection()?.IsDirty ?? false;
		}

		/// <summary>
		/// Same reconcile, clear and reload as OnEndSave, without a save and without re-reading the
		/// current code.
		/// </summary>
		public string TestReconcile()
		{
			string result = AnalysisCodeHierarchy.Reconcile(GetCodeCollection(), pendingCodeParents, pendingValues);
			pendingCodeParents.Clear();
			pendingValues.Clear();
			hierarchy = AnalysisCodeHierarchy.Load();
			RefreshCodeRows();
			RefreshParentCode();
			return result;
		}
	}
}
