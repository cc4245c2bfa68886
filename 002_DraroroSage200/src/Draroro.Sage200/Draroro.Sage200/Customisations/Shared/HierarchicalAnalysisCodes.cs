using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Sage.Accounting.Common;
using Sage.Accounting.Common.Forms;
using Sage.Accounting.Common.Forms.Controls;
using Sage.Common.Amendability;
using Sage.Common.Controls;
using Sage.Common.DataAccess;
using Sage.Common.UI;
using Sage.MMS.Controls;
using SageControls = Sage.ObjectStore.Controls;
using Draroro.Sage200.Coordinators.SystemManager;

namespace Draroro.Sage200.Customisations.Shared {

  /// <summary> Enforces analysis-code hierarchy inside an amendable Taskpad/Ledger form.
  ///           Attaches to a named analysis-code entity-input grid and, for each row,
  ///           restricts the value dropdown to the children of the selected parent. </summary>
  public class HierarchicalAnalysisCodes {

    /// <summary> Name of the analysis-code entity input on Sales Order / Invoice / Quote entry. </summary>
    public const string OrderProcessingInputControl = "analysisCodeEntityInputControl";

    /// <summary> Name of the analysis-code entity input on Stock Item record. </summary>
    public const string StockInputControl = "stockAnalysisCodeEntityInputControl";

    readonly AmendableForm amendableForm;
    readonly string inputControlName;
    readonly bool amendable;
    AnalysisCodeHierarchy hierarchy;
    SageControls.Grid grid;
    bool revalidateQueued;
    int attachAttempts;
    bool waitHooked;
    System.Windows.Forms.Timer retryTimer;
    /// <summary>
    /// The default of 1 applies when no column binds AnalysisCodeValue.
    /// </summary>
    int valueColumnIndex = 1; // sub-item index of the value column
    List<AnalysisCodeHierarchy.Problem> problems = new List<AnalysisCodeHierarchy.Problem>();

    /// <summary> Creates the validator for <paramref name="Form"/>, locating the named entity input. </summary>
    public HierarchicalAnalysisCodes(AmendableForm Form, string InputControlName) : this(Form, InputControlName, !((Form.Name ?? "")).Contains("OrderEntry")) {
    }

    /// <summary> Creates the validator for <paramref name="Form"/> with explicit editability. </summary>
    public HierarchicalAnalysisCodes(AmendableForm Form, string InputControlName, bool Amendable) {
      this.amendableForm = Form;
      this.inputControlName = InputControlName;
      this.amendable = Amendable;

      // While inert, no handlers are added, Grid stays null and Revalidate does nothing.
      if (!AnalysisCodeHierarchy.Enabled) {
        // No mapping setup - stay inert.
        return;
      }

      // A form not yet shown is attached once it is shown.
      System.Windows.Forms.Form form = amendableForm.UnderlyingControl as System.Windows.Forms.Form;
      // A null form means the underlying control is not a Form, so there is no Shown event to wait
      // for and attaching happens at once.
      if (form == null || form.Visible) {
        Attach();
      } else {
        form.Shown += (s, e) => Attach();
      }
    }

    /// <summary>True once the validator is wired up.</summary>
    public bool Attached { get; private set; }

    /// <summary>The analysis-code entity input grid, or null if not wired up.</summary>
    public SageControls.Grid Grid { get { return this.grid; } }

    /// <summary>Latest hierarchy problems.</summary>
    public IList<AnalysisCodeHierarchy.Problem> Problems { get { return this.problems; } }

    /// <summary> Finds the entity input and wires its grid. </summary>
    void Attach() {
      try {
        if (Attached) {
          return;
        }

        hierarchy = AnalysisCodeHierarchy.Load();
        // With zero links this returns without scheduling any retry, so the validator stays idle
        // for the life of the form.
        if (hierarchy.CodeLinkCount == 0) {
          Log.Info("HierarchicalAnalysisCodes: '" + amendableForm.Name + "' - no mapping links configured, validator idle");
          return;
        }

        Control root = amendableForm.UnderlyingControl;
        AnalysisCodeEntityInputControl entity = FindInput(root, out string where);
        if (entity == null) {
          // The control trace is logged only on the first failure, to keep retries out of the log.
          this.attachAttempts++;
          if (this.attachAttempts == 1) {
            Log.Info("HierarchicalAnalysisCodes: '" + amendableForm.Name + "' - not ready under " + root?.GetType().Name + ", looking for '" + this.inputControlName + "': " + Trace(root));
          }

          WaitForInput(root);
          return;
        }

        this.grid = entity.Controls.OfType<SageControls.Grid>().FirstOrDefault();
        if (this.grid == null) {
          Log.Info("HierarchicalAnalysisCodes: '" + amendableForm.Name + "' - input has no grid, value column left at default");
          // A missing grid also ends attachment without a retry.
          return;
        }

        HeaderItem valueColumn = this.grid.Columns.Cast<Sage.ObjectStore.Controls.GridColumn>().FirstOrDefault(c => c.ValueMember == "AnalysisCodeValue");
        if (valueColumn != null) {
          this.valueColumnIndex = valueColumn.Index;
        }

        this.grid.BeforeShowControl += this.OnBeforeShowControl;
        this.grid.ValueChanged += (s, e, original) => Revalidate();
        this.grid.DataSourceChanged += (s, e) => Revalidate();
        this.HookLookups();
        // Without this hook a non-editable form still gets marked cells, but its save is never
        // blocked.
        if (amendable) {
          this.amendableForm.BeginSave += this.OnBeginSave;
        }

        this.Attached = true;
        Log.Info(string.Format("HierarchicalAnalysisCodes: '{0}' - attached under {1} via {2}, value on sub-item {3}, {4} link(s), editable={5}", amendableForm.Name, amendableForm.UnderlyingControl?.GetType().Name, where, this.valueColumnIndex, hierarchy.CodeLinkCount, amendable ? "yes" : "no"));
        // This validates rows that were already loaded before the grid events were hooked.
        this.Revalidate();
      } catch (Exception ex) {
        Log.Error("HierarchicalAnalysisCodes: Attach failure on '" + amendableForm.Name + "' - " + ex.Message);
      }
    }

    /// <summary> Locates the analysis-code entity input: a Control.Find from
    ///           <paramref name="Root"/> first, then a walk of the control tree, then
    ///           Amendable's lookup by name. Sets <paramref name="Where"/> to the route
    ///           last tried, for diagnostics. </summary>
    AnalysisCodeEntityInputControl FindInput(Control Root, out string Where) {
      Where = "Control.Find";
      AnalysisCodeEntityInputControl aceic = (Root == null ? null : Root.Controls.Find(inputControlName, true).FirstOrDefault()) as AnalysisCodeEntityInputControl;
      if (aceic != null) {
        return aceic;
      }

      Where = "control tree walk";
      // This walk matches by type only, not by inputControlName, so it takes the first such input
      // found breadth first.
      foreach (Control control in Descendants(Root)) {
        aceic = control as AnalysisCodeEntityInputControl;
        if (aceic != null) {
          return aceic;
        }
      }

      Where = "AmendableForm.FindControlByName";
      AmendableControl aceic2 = amendableForm.FindControlByName(inputControlName);
      if (aceic2 != null) {
        return aceic2.UnderlyingControl as AnalysisCodeEntityInputControl;
      }
      return null;
    }

    /// <summary> Every control beneath Root, breadth first, including TabPages that are not
    ///           held in their TabControl's Controls; at most 5000 controls. </summary>
    static IEnumerable<Control> Descendants(Control Root) {
      Queue<Control> Pending = new Queue<Control>();
      if (Root != null) {
        Pending.Enqueue(Root);
      }

      int Visited = 0;
      // The walk is capped at 5000 controls so that a very deep or self-feeding control tree
      // cannot stall the UI thread. Trace reuses this walk, so its count also stops at 5000.
      while (Visited < 5000 && Pending.Count > 0) {
        Control Control = Pending.Dequeue();
        Visited++;
        yield return Control;

        foreach (Control child in Control.Controls) {
          Pending.Enqueue(child);
        }

        System.Windows.Forms.TabControl TabControl = Control as System.Windows.Forms.TabControl;
        if (TabControl != null) {
          foreach (System.Windows.Forms.TabPage TabPage in TabControl.TabPages) {
            // Tab pages that are not currently held in Controls would otherwise never be visited.
            // The Contains check stops pages that are already queued as children from being
            // visited twice.
            if (!Control.Controls.Contains(TabPage)) {
              Pending.Enqueue(TabPage);
            }
          }
        }
      }
    }

    /// <summary> A short trace of the controls under <paramref name="Root"/> that contain
    ///           "AnalysisCode" in their type or name, or are tab controls or pages, so a
    ///           failed lookup shows why. </summary>
    static string Trace(Control Root) {
      List<string> Notes = new List<string>();
      int Count = 0;
      foreach (Control Control in Descendants(Root)) {
        Count++;

        string TypeName = Control.GetType().Name;
        string ControlName = ((Control.Name as string) ?? "");
        if (ControlName.IndexOf("AnalysisCode", StringComparison.OrdinalIgnoreCase) >= 0 ||
            TypeName.IndexOf("AnalysisCode", StringComparison.OrdinalIgnoreCase) >= 0 ||
            Control is System.Windows.Forms.TabControl || Control is System.Windows.Forms.TabPage) {
          if (Notes.Count < 40) {
            Notes.Add(string.Format("{0}({1},{2})", ControlName, TypeName, Control.Controls.Count));
          }
        }
      }

      return string.Format("{0} controls reachable, of interest: {1}", Count, string.Join(" ", Notes));
    }

    /// <summary> Waits for the entity input to appear: retries when controls are added,
    ///           a tab is changed or a new business object is selected, and on a
    ///           one-second timer that gives up after 60 ticks. Hooks up only once. </summary>
    void WaitForInput(Control Underlying) {
      const int TicksToGiveUp = 60; // 60 seconds at the 1000ms interval after start
      // Attach calls this on every failed attempt. The flag keeps the event handlers and the timer
      // from being added again for each retry.
      if (this.waitHooked) {
        return;
      }

      this.waitHooked = true;
      ControlEventHandler added = (s, e) => TryAttach(Underlying);
      if (Underlying != null) {
        Underlying.ControlAdded += added;
      }

      EventHandler selected = (s, e) => TryAttach(Underlying);
      foreach (Control control in Descendants(Underlying)) {
        System.Windows.Forms.TabControl tabs = control as System.Windows.Forms.TabControl;
        if (tabs != null) {
          tabs.ControlAdded += added;
          tabs.SelectedIndexChanged += selected;
        }
      }

      // This is a separate retry route from the revalidation hooked in HookLookups, which only
      // exists after attach.
      amendableForm.NewBusinessObjectSelected += (e) => TryAttach(Underlying);

      int ticks = 0;
      this.retryTimer = new System.Windows.Forms.Timer();
      this.retryTimer.Interval = 1000;
      this.retryTimer.Tick += (s, e) => {
        ticks++;
        // Ticks 1 to 60 each retry Attach. The first tick after a successful attach, the 61st
        // tick, or a disposed form stops and disposes the timer.
        if (!Attached && ticks <= TicksToGiveUp && Underlying != null && !Underlying.IsDisposed) {
          this.Attach();
          return;
        }

        this.retryTimer.Stop();
        this.retryTimer.Dispose();
        this.retryTimer = null;
        // The failure is logged only when the form is still alive, because a disposed form means
        // it closed before the input appeared.
        if (!Attached && Underlying != null && !Underlying.IsDisposed) {
          Log.Info(string.Format("HierarchicalAnalysisCodes: '{0}' - still not ready for '{1}' after {2} attempt(s), stopping retry: {3}", amendableForm.Name, inputControlName, attachAttempts, Trace(Underlying)));
        }
      };
      this.retryTimer.Start();
    }

    /// <summary> Runs <see cref="Attach"/>, posted to the control's message queue once it
    ///           has a handle, directly before that. </summary>
    void TryAttach(Control control) {
      // BeginInvoke throws InvalidOperationException if the handle is gone between the check and
      // the call. That exception is swallowed and the other retry routes carry on.
      try {
        // The loop body always breaks, so it runs at most once.
        while (!Attached) {
          if (control == null || control.IsDisposed) {
            break;
          }

          if (control.IsHandleCreated) {
            // Posting lets the triggering event (a control added or a tab change) finish first.
            // Attached is checked again because several posted calls can queue up before one
            // succeeds.
            control.BeginInvoke(new Action(() => {
              if (!Attached) {
                Attach();
              }
            }));
            break;
          } else {
            Attach();
            break;
          }
        }
      } catch (InvalidOperationException) {
      }
    }

    /// <summary> Revalidates when the host form's customer, supplier or stock selection,
    ///           or its business object, changes. </summary>
    void HookLookups() {
      AmendableControl CustomerControl = amendableForm.FindControlByName("customerLookup");
      CustomerLookup customer = (CustomerControl == null ? null : CustomerControl.UnderlyingControl as CustomerLookup);
      if (customer != null) {
        customer.CustomerSelected += (s, a) => Revalidate();
      }

      AmendableControl supplierControl = amendableForm.FindControlByName("supplierLookup");
      SupplierLookup supplier = (supplierControl == null ? null : supplierControl.UnderlyingControl as SupplierLookup);
      if (supplier != null) {
        supplier.SupplierSelected += (s, a) => Revalidate();
      }

      AmendableControl stockControl = amendableForm.FindControlByName("stockLookup");
      StockLookup stock = (stockControl == null ? null : stockControl.UnderlyingControl as StockLookup);
      if (stock != null) {
        stock.StockItemSelected += (s, a) => Revalidate();
      }

      amendableForm.NewBusinessObjectSelected += (e) => Revalidate();
    }

    /// <summary> Collects the current rows of the entity input's grid. </summary>
    public List<AnalysisCodeEntityInput> Rows() {
      List<AnalysisCodeEntityInput> Results = new List<AnalysisCodeEntityInput>();
      // A null or non-enumerable data source yields no rows.
      foreach (object Source in (grid == null ? null : (grid.DataSource as System.Collections.IEnumerable)) ?? new List<object>()) {
        // Rows without a mapping are left out, so they never get a field message or a marked cell.
        if (Source is AnalysisCodeEntityInput Row && Row.AnalysisCodeMapping != null) {
          Results.Add(Row);
        }
      }

      return Results;
    }

    /// <summary> The value text of a row, or empty if it has none or it cannot be read. </summary>
    static string ValueOf(AnalysisCodeEntityInput row) {
      try {
        AnalysisCodeValue value = row.AnalysisCodeValue;
        return value == null ? "" : value.Value ?? "";
      } catch (Exception ex) {
        Log.Error("HierarchicalAnalysisCodes: reading value for '" + AnalysisCodeHierarchy.CodeName(row.AnalysisCodeMapping) + "' - " + ex.Message);
        return "";
      }
    }

    /// <summary> The value collection the given row may pick, or null to leave it untouched.
    ///           Exposed so taskpads can drive their own analysis-code grid rows. </summary>
    public AnalysisCodeValueCollection AllowedFor(AnalysisCodeEntityInput Input) {
      if (Input == null || Input.AnalysisCodeMapping == null) {
        return null;
      }

      if (Input.AnalysisCodeMapping.AnalysisCodeDbKey.IsNull) {
        return null;
      }

      AnalysisCode Code = Input.AnalysisCodeMapping.AnalysisCode;
      long ParentCodeKey = this.hierarchy.ParentCodeKey(AnalysisCodeHierarchy.Key(Code));
      // A parent key of 0 means the code has no parent, so its values are not restricted.
      if (ParentCodeKey == 0) {
        return null;
      }

      // The parent row is identified by its code only, never by its value.
      AnalysisCodeEntityInput ParentRow = Rows().FirstOrDefault(r => AnalysisCodeHierarchy.Key(r.AnalysisCodeMapping.AnalysisCodeDbKey) == ParentCodeKey);
      if (ParentRow == null) {
        return null;
      }

      long ParentValueKey = this.hierarchy.ValueKey(ParentRow.AnalysisCodeMapping.AnalysisCode, ValueOf(ParentRow));
      return this.hierarchy.AllowedValues(Code, ParentValueKey);
    }

    /// <summary> Restricts the value column of one expanded sub-editor. </summary>
    void OnBeforeShowControl(object sender, BeforeShowControlEventArgs e) {
      try {
        // Only the value column's editor is restricted, and other columns pass through.
        if (e.SubItem == null || e.SubItem.Index != this.valueColumnIndex) {
          return;
        }

        AnalysisCodeEntityInput Input = e.SubItem.ListItem.DataSource as AnalysisCodeEntityInput;
        string Name = (Input == null ? "(invalid row)" : AnalysisCodeHierarchy.CodeName(Input.AnalysisCodeMapping));

        AnalysisCodeValueLookup valueLookup = (e.Control as AnalysisCodeValueLookup);
        if (valueLookup == null) {
          Log.Info("HierarchicalAnalysisCodes: value editor for '" + Name + "' is " + (e.Control == null ? "(null)" : e.Control.GetType().FullName) + ", not an AnalysisCodeValueLookup");
          return;
        }

        AnalysisCodeValueCollection Allowed = AllowedFor(Input);
        if (Allowed == null) {
          // The message is logged only for codes that have a parent, so codes outside the
          // hierarchy stay silent.
          if (Input != null && this.hierarchy.HasParent(AnalysisCodeHierarchy.Key(Input.AnalysisCodeMapping.AnalysisCode))) {
            Log.Info("HierarchicalAnalysisCodes: value editor for '" + Name + "' left unrestricted, no parent value set");
          }

          return;
        }

        ((PopupListTextBox)valueLookup).DataSource = Allowed;
        // Hiding the new-value button keeps the user from adding a value outside the allowed list.
        valueLookup.ShowNewValueButton = false;

        Log.Info(string.Format("HierarchicalAnalysisCodes: '{0}' restricted to {1} value(s)", Name, Allowed.Count));
      } catch (Exception ex) {
        Log.Error("HierarchicalAnalysisCodes: BeforeShowControl failure - " + ex.Message);
      }
    }

    /// <summary> Queues <see cref="Apply"/> on the grid's message queue; further calls
    ///           before it runs are ignored. </summary>
    public void Revalidate() {
      // Several events in a row (value, data source, lookup) collapse into one queued Apply.
      if (this.grid == null || this.revalidateQueued) {
        return;
      }

      this.revalidateQueued = true;
      try {
        if (this.grid.IsHandleCreated) {
          this.grid.BeginInvoke(new Action(() => this.Apply()));
        } else {
          this.Apply();
        }
      } catch (InvalidOperationException) {
        // Without resetting the flag, a failed BeginInvoke would block every later revalidation.
        this.revalidateQueued = false;
      }
    }

    /// <summary> Runs the hierarchy, greys out the offending rows' VALUE cells and sets a
    ///           field message so the record cannot be saved. Safe to call more than once. </summary>
    public List<AnalysisCodeHierarchy.Problem> Apply() {
      // The flag is cleared before the work starts, so a change raised while Apply runs queues a
      // fresh pass.
      this.revalidateQueued = false;
      try {
        if (this.grid == null || this.grid.IsDisposed) {
          return this.problems;
        }

        List<AnalysisCodeEntityInput> Inputs = Rows();
        List<AnalysisCodeHierarchy.MappingValue> Values = Inputs.Select(r => new AnalysisCodeHierarchy.MappingValue { Mapping = r.AnalysisCodeMapping, Value = ValueOf(r) }).ToList();
        this.problems = this.hierarchy.Validate(Values);

        // Problems are matched to each row's own mapping object by reference, whatever its Equals
        // does. If several problems share a mapping, only the last message is kept.
        IDictionary<AnalysisCodeMapping, string> Problems = new Dictionary<AnalysisCodeMapping, string>(AnalysisCodeHierarchy.ReferenceComparer<AnalysisCodeMapping>.Instance);
        foreach (AnalysisCodeHierarchy.Problem problem in this.problems) {
          Problems[problem.Mapping] = problem.Message;
        }

        foreach (AnalysisCodeEntityInput Row in Inputs) {
          Problems.TryGetValue(Row.AnalysisCodeMapping, out string Message);
          // A null message with severity None clears a message set on an earlier pass.
          Row.SetFieldMessage("AnalysisCodeValue", Message, (Message == null ? Sage.ObjectStore.ValidationSeverity.None : Sage.ObjectStore.ValidationSeverity.Error));
        }

        // Colour the rendered VALUE cell of each row.
        for (int index = 0; index < this.grid.Items.Count; index++) {
          Sage.Common.Controls.ListItem Item = this.grid.Items[index];
          AnalysisCodeEntityInput Row = Item.DataSource as AnalysisCodeEntityInput;
          // Items with fewer sub-items than the value column index are skipped to avoid an
          // out-of-range index.
          if (Row != null && Row.AnalysisCodeMapping != null && Item.SubItems.Count > this.valueColumnIndex) {
            Problems.TryGetValue(Row.AnalysisCodeMapping, out string Message);
            MarkCell(Item.SubItems[this.valueColumnIndex], Message);
          }
        }

        this.grid.Invalidate();
      } catch (Exception ex) {
        Log.Error("HierarchicalAnalysisCodes: Apply failure - " + ex.Message);
      }

      return this.problems;
    }

    /// <summary> Marks one cell as in error, with error colours and the message as its
    ///           tooltip, or clears an earlier mark when there is no message. </summary>
    static void MarkCell(Sage.Common.Controls.ListSubItem cell, string message) {
      if (string.IsNullOrEmpty(message)) {
        // A cell that is valid and not in error colours is left alone, so repeated passes do not
        // touch clean cells.
        if (cell.IsValid && cell.BackColor != SageControlColour.ErrorBackColour) {
          return;
        }

        cell.IsValid = true;
        // Only colours that equal the error colours are reset, so colours set elsewhere are kept.
        if (cell.BackColor == SageControlColour.ErrorBackColour) {
          cell.BackColor = Color.Transparent;
        }

        if (cell.ForeColor == SageControlColour.ErrorForeColour) {
          cell.ForeColor = Color.Transparent;
        }

        cell.TempSelectedBackColor = Color.Transparent;
        cell.ToolTip = string.Empty;
        return;
      }

      cell.IsValid = false;
      cell.BackColor = SageControlColour.ErrorBackColour;
      cell.ForeColor = SageControlColour.ErrorForeColour;
      // A selected cell would otherwise paint its selection colour over the error colour.
      if (cell.Selected) {
        cell.TempSelectedBackColor = cell.BackColor;
      }

      cell.ToolTip = message;
    }

    /// <summary> Blocks save while the hierarchy is broken. </summary>
    void OnBeginSave(object sender, System.ComponentModel.CancelEventArgs e) {
      try {
        // If another handler has already cancelled the save, validation is skipped.
        if (e.Cancel) {
          return;
        }

        string Refusal = this.SaveRefusal();
        if (Refusal != null) {
          // The throw sends the refusal through the same catch as unexpected errors, so every
          // failure both alerts the user and cancels the save.
          throw new System.Data.DataException(Refusal);
        }
      } catch (Exception Ex) {
        Utils.Alert(Ex);
        e.Cancel = true;
      }
    }

    /// <summary> Returns a refusal message if the entered rows are not hierarchy-consistent,
    ///           or null if they are. </summary>
    public string SaveRefusal() {
      // Apply runs directly here rather than being queued, so the refusal reflects the rows as
      // they are at save time and the cells are marked before the alert.
      List<AnalysisCodeHierarchy.Problem> Problems = this.Apply();
      return (Problems.Count == 0 ? null : "The analysis codes do not follow the code hierarchy: " + AnalysisCodeHierarchy.Describe(Problems));
    }
  }
}
