/*
 * Static extension helpers for a Sage 200 add-on, covering Win32 window calls, query filters on
 * PersistentObjectCollection, number parsing from NumberTextBox, and column builders for List and
 * Grid controls. The class keeps no fields, so each helper works only on the objects passed to it.
 * The filter helpers add to the collection's existing Query.Filters, and the Find overloads then
 * run Items.Find, so filters from earlier calls stay in place. The column builders set alignment
 * and formatting by column kind and add the column to the control. With Amendable set, the Grid
 * builders also add an editor control to the grid and bind it through a ControlMember taken from
 * Strings.Get.
 */
using Sage.Common.Amendability;
using Sage.Common.Collections.Generic;
using Sage.Common.Controls;
using Sage.Common.Data;
using Sage.ObjectStore;
using Sage.ObjectStore.Controls;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Sage.Common.UI;
using Draroro.Sage200.Models;
using List = Sage.ObjectStore.Controls.List;
using ListColumn = Sage.ObjectStore.Controls.ListColumn;
using Grid = Sage.ObjectStore.Controls.Grid;
using GridColumn = Sage.ObjectStore.Controls.GridColumn;
using EnumComboBox = Sage.ObjectStore.Controls.EnumComboBox;
using MaskedTextBox = Sage.ObjectStore.Controls.MaskedTextBox;
using NumberTextBox = Sage.ObjectStore.Controls.NumberTextBox;
using CheckBox = Sage.ObjectStore.Controls.CheckBox;
using TabControl = Sage.Common.Controls.TabControl;
using TabPage = System.Windows.Forms.TabPage;
using Form = System.Windows.Forms.Form;
using Filter = Sage.ObjectStore.Filter;

namespace Draroro.Sage200
{
	public static class Extensions
	{

		/// <summary>
		/// Win32 FindWindow returns the handle of a top-level window whose class name and title
		/// match, with null for either argument matching any value; it returns zero when no window
		/// matches.
		/// </summary>
		[ DllImport( "USER32.DLL", CharSet = CharSet.Unicode ) ]
		public static extern nint FindWindow( string lpClassName, string lpWindowName );


		[ DllImport( "user32.dll" ) ]
		private static extern bool ShowWindow( nint hWnd, uint nCmdShow );

		[ DllImport( "user32.dll" ) ]
		private static extern nint GetFocus();

		[ DllImport( "user32.dll" ) ]
		private static extern void SetFocus( nint hWnd );

		/// <summary>
		/// Win32 SetForegroundWindow tries to bring the window behind the handle to the front and
		/// returns false if Windows refuses.
		/// </summary>
		[ DllImport( "USER32.DLL" ) ]
		public static extern bool SetForegroundWindow( nint hWnd );


		/// <summary>
		/// Returns at once unless cancellation was requested. When it was, an error built from Done
		/// and Total (for example 3 and 10 are formatted into the message) is added to Errors, if a
		/// list was given, and then OperationCanceledException is thrown. A null Errors skips the
		/// record but still throws.
		/// </summary>
		public static void ThrowIfCancelled( this CancellationToken CancelToken, List<GenericError>? Errors, int Done, int Total ) {
			if ( !CancelToken.IsCancellationRequested ) {
				return;
			}

			Errors?.Add(new GenericError( Strings.Get( 26620 ), string.Format( Strings.Get( 26506 ), Done, Total ) ));
			CancelToken.ThrowIfCancellationRequested( );
		}

		/// <summary>
		/// Formats as four-digit year, two-digit month and two-digit day with no separators, so the
		/// results sort as text in date order.
		/// </summary>
		public static string Reverse( this DateTime Date ) {
			return Date.ToString( "yyyyMMdd" );
		}

		public static Control? FindChildControl( this Control ParentCntl, string Name ) {
			return FindChildControl( ParentCntl, Name, false );
		}

		/// <summary>
		/// Depth-first, pre-order search that tests the control itself before its children and
		/// returns the first match, so a parent with the same name hides its descendants. Returns
		/// null when nothing in the tree matches.
		/// </summary>
		public static Control? FindChildControl( this Control ParentCntl, string Name, bool Debug ) {
			if ( ParentCntl.Name == Name ) {
				return ParentCntl;
			}

			foreach ( Control item in ParentCntl.Controls ) {
				Control? control;
				if ((control = FindChildControl(item, Name, Debug)) != null) {
					return control;
				}
			}

			return null;
		}

		/// <summary>
		/// Adds an equality-style Filter to the collection's query and returns First cast to
		/// PersistentObject, or null if First is not one. The filter stays on Query.Filters, so a
		/// second call narrows the query further.
		/// </summary>
		public static PersistentObject? Fetch( this PersistentObjectCollection Items, string Field, object? Value ) {
			Items.Query.Filters.Add(new Filter(Field, Value));
			return Items.First as PersistentObject;
		}

		public static void Find( this PersistentObjectCollection Items, string Field, object? Value ) {
			// Single-field form: the one operator is left at the FilterOperator default value, not
			// set explicitly.
			string[] Fields = new string[1] { Field };
			FilterOperator[] Operators = new FilterOperator[1];
			object[] Values = new object[1] { Value! };
			Items.Find( Fields, Operators, Values );
		}

		/// <summary>
		/// Fills one FilterOperator.Equal per field and passes on, so Values must have at least
		/// Fields.Length entries.
		/// </summary>
		public static void Find( this PersistentObjectCollection Items, string[] Fields, object[] Values ) {
			FilterOperator[] Operators = new FilterOperator[Fields.Length];
			for ( int i = 0; i < Fields.Length; i++ ) {
				Operators[ i ] = FilterOperator.Equal;
			}

			Items.Find( Fields, Operators, Values );
		}

		/// <summary>
		/// Fields, Operators and Values are matched by position: the third field uses Operators[2]
		/// and Values[2]. Either shorter array throws IndexOutOfRangeException. All filters are
		/// added before the single Items.Find call.
		/// </summary>
		public static void Find( this PersistentObjectCollection Items, string[] Fields, FilterOperator[] Operators, object[] Values ) {
			int i = 0;
			foreach ( string field in Fields ) {
				Items.Query.Filters.Add( new Filter( field, Operators[ i ], Values[ i ] ) );
				i++;
			}

			Items.Find();
		}

		public static AvailabilityExtender? GetAvailabilityExtender( this AmendableForm Form, string AvailabilityExtenderName ) {
			return Form.GetAvailabilityExtender( null, AvailabilityExtenderName );
		}

		/// <summary>
		/// With ControlName null it searches the form-wide extenders, otherwise those of the named
		/// control. Keys are compared through ToString, and the loop does not stop at a match, so
		/// if several keys match, the last one enumerated wins. Returns null when none match.
		/// </summary>
		public static AvailabilityExtender? GetAvailabilityExtender( this AmendableForm Form, string? ControlName, string AvailabilityExtenderName ) {
			AvailabilityExtender? result = null;
			Hashtable hashtable = ((ControlName != null) ? Form.GetAvailabilityExtenders(ControlName) : Form.GetAvailabilityExtenders());
			foreach ( DictionaryEntry item in hashtable ) {
				if ( item.Key.ToString() == AvailabilityExtenderName ) {
					result = item.Value as AvailabilityExtender;
				}
			}

			return result;
		}

		/// <summary>
		/// Clears every node under each root, depth first, so children are reset before their
		/// parent.
		/// </summary>
		public static void ClearCheckedNodes( this ThreeStateTreeView TreeView ) {
			foreach ( object node in TreeView.Nodes ) {
				ClearCheckedNode( node as ThreeStateTreeNode );
			}
		}

		/// <summary>
		/// Sets both Checked and CheckState, since the three-state node keeps a check state beside
		/// the plain Checked flag.
		/// </summary>
		private static void ClearCheckedNode( ThreeStateTreeNode? Node ) {
			foreach ( object node in Node!.Nodes ) {
				ClearCheckedNode( node as ThreeStateTreeNode );
			}

			if ( Node != null ) {
				Node.Checked = false;
				Node.CheckState = CheckStateEnum.Unchecked;
			}
		}

		/// <summary>
		/// Clear runs before Update, so Update is called on a collection that is already empty.
		/// </summary>
		public static void Delete( this PersistentObjectCollection Items ) {
			Items.Clear();
			Items.Update();
		}

		/// <summary>
		/// TryParse leaves result at zero on any failure, so empty text, non-numeric text or an
		/// overflow such as "70000" all give 0 and no exception.
		/// </summary>
		public static short AsShort( this NumberTextBox NumberTextBox ) {
			short result = 0;
			short.TryParse( NumberTextBox.Text, out  result );
			return result;
		}

		public static int AsInt( this NumberTextBox NumberTextBox ) {
			int result = 0;
			int.TryParse( NumberTextBox.Text, out  result );
			return result;
		}

		/// <summary>
		/// decimal.TryParse uses the current culture, so the decimal separator follows the user's
		/// regional settings. Unparsable text gives 0.
		/// </summary>
		public static decimal AsDecimal( this NumberTextBox NumberTextBox ) {
			decimal result = 0.0M;
			decimal.TryParse( NumberTextBox.Text, out  result );
			return result;
		}

		public static long AsLong( this NumberTextBox NumberTextBox ) {
			long result = 0L;
			long.TryParse( NumberTextBox.Text, out  result );
			return result;
		}

		/// <summary>
		/// Matches the trimmed column caption against ColumnCaption exactly and case-sensitively,
		/// so "  Code " matches "Code". Returns the first match, or null if none matches.
		/// </summary>
		public static Sage.Common.Controls.ListColumn GetColumn( this Sage.Common.Controls.List List, string ColumnCaption ) {
			Sage.Common.Controls.ListColumn? result = null;
			BindingArrayList<object> columns = List.Columns;
			foreach ( Sage.Common.Controls.ListColumn item in columns ) {
				if ( item.Caption.Trim() == ColumnCaption ) {
					result = item;
					break;
				}
			}

			return result!;
		}

		/// <summary>
		/// Casts to the base Sage.Common.Controls.List to reuse the caption search, then narrows
		/// with as, so a column of another type gives null.
		/// </summary>
		public static ListColumn? GetColumn( this List? List, string? Caption ) {
			return ( (Sage.Common.Controls.List)List! ).GetColumn(Caption!) as ListColumn;
		}

		public static GridColumn? GetColumn( this Grid? Grid, string? Caption ) {
			return ( (Sage.Common.Controls.List)Grid! ).GetColumn(Caption!) as GridColumn;
		}

		public static ListColumn AddEnumColumn( this List List, string Caption, string EnumProperty ) {
			return AddEnumColumn( List, Caption, EnumProperty, false );
		}

		/// <summary>
		/// Enum columns are built as unsortable text columns that show EnumProperty through
		/// DisplayMember.
		/// </summary>
		public static ListColumn AddEnumColumn( this List List, string? Caption, string? EnumProperty, bool AutoSize ) {
			ListColumn listColumn = new ListColumn();
			listColumn.Caption = Caption;
			listColumn.DisplayMember = EnumProperty;
			listColumn.AutoSize = AutoSize;
			listColumn.Sortable = false;
			listColumn.Alignment = CaptionAlignment.Left;
			listColumn.ContentAlignment = ContentAlignment.MiddleLeft;
			listColumn.Formatting = ColumnFormatting.Text;

			List.Columns.Add(listColumn);
			return listColumn;
		}

		public static ListColumn AddTextColumn( this List List, string? Caption, string? DisplayMember ) {
			return AddTextColumn( List, Caption, DisplayMember, false );
		}

		public static ListColumn AddTextColumn( this List List, string? Caption, string? DisplayMember, bool AutoSize ) {
			ListColumn listColumn = new ListColumn();
			listColumn.Caption = Caption;
			listColumn.DisplayMember = DisplayMember;
			listColumn.AutoSize = AutoSize;
			listColumn.Alignment = CaptionAlignment.Left;
			listColumn.ContentAlignment = ContentAlignment.MiddleLeft;
			List.Columns.Add( listColumn );
			return listColumn;
		}

		public static ListColumn AddNumericColumn( this List List, string? Caption, string? DisplayMember ) {
			return AddNumericColumn( List, Caption, DisplayMember, false );
		}

		/// <summary>
		/// Right-aligned, with the number format taken from Strings.Get(26454) instead of the
		/// Formatting property the other column kinds set.
		/// </summary>
		public static ListColumn AddNumericColumn( this List List, string? Caption, string? DisplayMember, bool AutoSize ) {
			ListColumn listColumn = new ListColumn();
			listColumn.Caption = Caption;
			listColumn.DisplayMember = DisplayMember;
			listColumn.AutoSize = AutoSize;
			listColumn.Alignment = CaptionAlignment.Right;
			listColumn.ContentAlignment = ContentAlignment.MiddleRight;
			listColumn.Format( Strings.Get( 26454 ) );
			List.Columns.Add( listColumn );
			return listColumn;
		}

		public static ListColumn AddYesBlankColumn( this List List, string? Caption, string? DisplayMember ) {
			return AddYesBlankColumn( List, Caption, DisplayMember, false );
		}

		public static ListColumn AddYesBlankColumn( this List List, string? Caption, string? DisplayMember, bool AutoSize ) {
			ListColumn listColumn = new ListColumn();
			listColumn.Caption = Caption;
			listColumn.DisplayMember = DisplayMember;
			listColumn.AutoSize = AutoSize;
			listColumn.Alignment = CaptionAlignment.Center;
			listColumn.ContentAlignment = ContentAlignment.MiddleCenter;
			listColumn.Formatting = ColumnFormatting.YesBlank;
			List.Columns.Add( listColumn );
			return listColumn;
		}

		public static ListColumn AddYesNoColumn( this List List, string? Caption, string? DisplayMember ) {
			return AddYesNoColumn( List, Caption, DisplayMember, false );
		}

		public static ListColumn AddYesNoColumn( this List List, string? Caption, string? DisplayMember, bool AutoSize ) {
			ListColumn listColumn = new ListColumn();
			listColumn.Caption = Caption;
			listColumn.DisplayMember = DisplayMember;
			listColumn.AutoSize = AutoSize;
			listColumn.Alignment = CaptionAlignment.Center;
			listColumn.ContentAlignment = ContentAlignment.MiddleCenter;
			listColumn.Formatting = ColumnFormatting.YesNo;
			List.Columns.Add( listColumn );
			return listColumn;
		}

		public static GridColumn AddTextColumn( this Grid Grid, string? Caption, string? DisplayMember ) {
			return AddTextColumn( Grid, Caption, DisplayMember, false, false );
		}

		/// <summary>
		/// The column is added to Grid.Columns before any editor is attached. With Amendable true,
		/// a MaskedTextBox is added to Grid.Controls so the grid parents it, then bound to the
		/// column through the ControlMember name.
		/// </summary>
		public static GridColumn AddTextColumn( this Grid Grid, string? Caption, string? DisplayMember, bool AutoSize, bool Amendable ) {
			GridColumn gridColumn = new GridColumn();

			gridColumn.Caption = Caption;
			gridColumn.DisplayMember = DisplayMember;
			gridColumn.AutoSize = AutoSize;
			gridColumn.Alignment = CaptionAlignment.Left;
			gridColumn.ContentAlignment = ContentAlignment.MiddleLeft;
			Grid.Columns.Add( gridColumn );
			if ( Amendable ) {
				MaskedTextBox maskedTextBox = new MaskedTextBox();
				Grid.Controls.Add( maskedTextBox );
				gridColumn.Control = maskedTextBox;
				gridColumn.ControlMember = Strings.Get( 26372 );
			}

			return gridColumn;
		}

		public static GridColumn AddNumericColumn( this Grid Grid, string? Caption, string? DisplayMember ) {
			return AddNumericColumn( Grid, Caption, DisplayMember, false, false );
		}

		/// <summary>
		/// Same order as the text column, but the editor is a NumberTextBox bound through its own
		/// ControlMember.
		/// </summary>
		public static GridColumn AddNumericColumn( this Grid Grid, string? Caption, string? DisplayMember, bool AutoSize, bool Amendable ) {
			GridColumn gridColumn = new GridColumn();

			gridColumn.Caption = Caption;
			gridColumn.DisplayMember = DisplayMember;
			gridColumn.AutoSize = AutoSize;
			gridColumn.Alignment = CaptionAlignment.Right;
			gridColumn.ContentAlignment = ContentAlignment.MiddleRight;
			Grid.Columns.Add( gridColumn );
			if ( Amendable ) {
				NumberTextBox numberTextBox = new NumberTextBox();
				Grid.Controls.Add( numberTextBox );
				gridColumn.Control = numberTextBox;
				gridColumn.ControlMember = Strings.Get( 26389 );
			}

			return gridColumn;
		}

		public static GridColumn AddYesBlankColumn( this Grid Grid, string? Caption, string? DisplayMember ) {
			return AddYesBlankColumn( Grid, Caption, DisplayMember, false, false );
		}

		/// <summary>
		/// With Amendable true, a CheckBox is the editor. Yes/no and yes/blank columns each take
		/// their own ControlMember name from Strings.Get.
		/// </summary>
		public static GridColumn AddYesBlankColumn( this Grid Grid, string? Caption, string? DisplayMember, bool AutoSize, bool Amendable ) {
			GridColumn gridColumn = new GridColumn();

			gridColumn.Caption = Caption;
			gridColumn.DisplayMember = DisplayMember;
			gridColumn.AutoSize = AutoSize;
			gridColumn.Alignment = CaptionAlignment.Center;
			gridColumn.ContentAlignment = ContentAlignment.MiddleCenter;
			gridColumn.Formatting = ColumnFormatting.YesBlank;
			Grid.Columns.Add( gridColumn );
			if ( Amendable ) {
				CheckBox checkBox = new CheckBox();
				Grid.Controls.Add( checkBox );
				gridColumn.Control = checkBox;
				gridColumn.ControlMember = Strings.Get( 26398 );
			}

			return gridColumn;
		}

		/// <summary>
		/// The caller supplies the combo box. EnsureItemsLoaded runs before it is added to the grid
		/// and used as the editor, so its items exist already. Unlike the other enum overloads, the
		/// column binds through ValueMember, and the combo's ValueMember is set last.
		/// </summary>
		public static GridColumn AddEnumColumn( this Grid Grid, string Caption, string ColumnEnum, bool AutoSize, EnumComboBox EnumComboBox ) {
			EnumComboBox.EnsureItemsLoaded();
			Grid.Controls.Add( EnumComboBox );
			GridColumn gridColumn = new GridColumn();
			gridColumn.Caption = Caption;
			gridColumn.ValueMember = ColumnEnum;
			gridColumn.AutoSize = AutoSize;
			gridColumn.Alignment = CaptionAlignment.Left;
			gridColumn.ContentAlignment = ContentAlignment.MiddleLeft;
			gridColumn.Formatting = ColumnFormatting.Text;
			Grid.Columns.Add( gridColumn );
			gridColumn.Control = EnumComboBox;
			EnumComboBox.ValueMember = Strings.Get( 26309 );
			return gridColumn;
		}

		public static GridColumn AddYesNoColumn( this Grid Grid, string? Caption, string? DisplayMember ) {
			return AddYesNoColumn( Grid, Caption, DisplayMember, false, false );
		}

		public static GridColumn AddYesNoColumn( this Grid Grid, string? Caption, string? DisplayMember, bool AutoSize, bool Amendable ) {
			GridColumn gridColumn = new GridColumn();

			gridColumn.Caption = Caption;
			gridColumn.DisplayMember = DisplayMember;
			gridColumn.AutoSize = AutoSize;
			gridColumn.Alignment = CaptionAlignment.Center;
			gridColumn.ContentAlignment = ContentAlignment.MiddleCenter;
			gridColumn.Formatting = ColumnFormatting.YesNo;
			Grid.Columns.Add( gridColumn );
			if ( Amendable ) {
				CheckBox checkBox = new CheckBox();
				Grid.Controls.Add( checkBox );
				gridColumn.Control = checkBox;
				gridColumn.ControlMember = Strings.Get( 26344 );
			}

			return gridColumn;
		}

		public static GridColumn AddEnumColumn( this Grid Grid, string? Caption, string? EnumProperty ) {
			return AddEnumColumn( Grid, Caption, EnumProperty, false );
		}

		/// <summary>
		/// Read-only enum column for a grid: DisplayMember binding, text formatting and no editor
		/// control.
		/// </summary>
		public static GridColumn AddEnumColumn( this Grid Grid, string? Caption, string? EnumProperty, bool AutoSize ) {
			GridColumn gridColumn = new GridColumn();

			gridColumn.Caption = Caption;
			gridColumn.DisplayMember = EnumProperty;
			gridColumn.AutoSize = AutoSize;
			gridColumn.Alignment = CaptionAlignment.Left;
			gridColumn.ContentAlignment = ContentAlignment.MiddleLeft;
			gridColumn.Formatting = ColumnFormatting.Text;
			Grid.Columns.Add( gridColumn );
			return gridColumn;
		}

		/// <summary>
		/// Calls the Indicate method matching the extender's current StateOfExtender, so the
		/// visible state is applied again. A state not listed in the switch does nothing.
		/// </summary>
		public static void Reindicate( this AvailabilityExtender AvailabilityExtender ) {
			switch ( AvailabilityExtender.StateOfExtender ) {
				case AvailabilityState.Available:
					AvailabilityExtender.IndicateAvailable();
					break;
				case AvailabilityState.Disabled:
					AvailabilityExtender.IndicateDisabled();
					break;
				case AvailabilityState.ReadOnly:
					AvailabilityExtender.IndicateReadOnly();
					break;
				case AvailabilityState.Unavailable:
					AvailabilityExtender.IndicateUnavailable();
					break;
			}
		}

		public static void AddFilter( this PersistentObjectCollection Collection, string Field, object? Value ) {
			Collection.AddFilter( Field, FilterOperator.Equal, Value );
		}

		/// <summary>
		/// Appends the filter to Query.Filters without running the query, so it takes effect on the
		/// next Find or fetch.
		/// </summary>
		public static void AddFilter( this PersistentObjectCollection Collection, string Field, FilterOperator FilterOperator, object? Value ) {
			Collection.Query.Filters.Add(new Filter(Field, FilterOperator, Value));
		}

		/// <summary>
		/// Source is set last, after the display and sorting options. Type.ToString gives the
		/// type's full name, namespace included.
		/// </summary>
		public static void Populate( this EnumComboBox EnumComboBox, Type Enum ) {
			EnumComboBox.DisplayMember = Strings.Get( 26271 );
			EnumComboBox.DisplayMemberType = DisplayMemberType.ItemString;
			EnumComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			EnumComboBox.QuickSearch = true;
			EnumComboBox.SortedEnumList = true;
			EnumComboBox.Source = Enum.ToString();
		}

		/// <summary>
		/// Works only when the combo has no items and has a Source. It is placed in a temporary
		/// Form, and reading Handle forces its window handle to be created before Items.Count is
		/// read. It is removed before form.Dispose, because disposing a Form also disposes the
		/// controls still on it.
		/// </summary>
		public static void EnsureItemsLoaded( this EnumComboBox? EnumComboBox ) {
			if ( EnumComboBox!.Items.Count <= 0 && !string.IsNullOrEmpty( EnumComboBox.Source ) ) {
				Form form = new Form { Controls = { EnumComboBox! } };
				_ = EnumComboBox.Handle;
				_ = EnumComboBox.Items.Count;
				form.Controls.Remove( EnumComboBox );
				form.Dispose();
			}
		}

		/// <summary>
		/// Applies the tab-page styling to every page; an entry that is not a TabPage becomes null
		/// in the cast.
		/// </summary>
		public static void ApplyColourAndPadding( this TabControl TabControl ) {
			foreach ( object tabPage in TabControl.TabPages ) {
				( tabPage as TabPage ).ApplyColourAndPadding();
			}
		}

		/// <summary>
		/// Sets a fixed light grey background (217, 217, 217) and padding of 10 at the top and 3 on
		/// the other sides.
		/// </summary>
		public static void ApplyColourAndPadding( this TabPage? TabPage ) {
			TabPage!.BackColor = Color.FromArgb(217, 217, 217);
			TabPage.Padding = new Padding(3, 10, 3, 3);
		}
	}
}
