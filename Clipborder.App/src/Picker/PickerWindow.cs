/*
 * Shows a topmost list of at most MaxLabels stored items, snippets ahead of history, and turns
 * keys into store calls. Every change made through the store (delete, promote, edit) is followed
 * by Reload, which rebuilds _items and the list's strings together so a list index always names
 * the same item in _items. While _editing is set, the list is hidden and the key handlers leave
 * input to the text box except Esc and Ctrl+Enter. Picking hands the item to the callback given at
 * construction and then closes the window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Clipborder.Core.Abstractions;
using Clipborder.Core.Models;
using Clipborder.Core.Selection;
using Clipborder.Core.Text;

namespace Clipborder.App.Picker;

/// <summary>
/// The Ctrl double-tap picker: snippets, then history, each row under its selection label.
/// A label key, Enter or a double click picks a row; Delete, Insert and F2 delete, promote and
/// edit it. Esc or losing focus closes the window.
/// </summary>
public sealed class PickerWindow : Window
{
    private readonly IItemStore _store;
    private readonly Action<ClipboardItem> _pick;
    private readonly ListBox _list = new();
    private readonly TextBox _editor = new() { AcceptsReturn = true, TextWrapping = TextWrapping.Wrap, Visibility = Visibility.Collapsed };
    private List<ClipboardItem> _items = new();
    private ClipboardItem? _editing;
    /// <summary>
    /// Set once closing has begun, so the deactivation that closing itself causes does not call
    /// Close a second time.
    /// </summary>
    private bool _closing;

    public PickerWindow(IItemStore store, Action<ClipboardItem> pick)
    {
        _store = store;
        _pick = pick;
        Title = "Clipborder";
        Width = 420;
        Height = 480;
        Topmost = true;
        ShowInTaskbar = false;
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
        Content = new Grid { Children = { _list, _editor } };

        _list.MouseDoubleClick += (_, _) => PickSelected();
        PreviewKeyDown += OnPreviewKeyDown;
        PreviewTextInput += OnPreviewTextInput;
        Closing += (_, _) => _closing = true;
        Deactivated += (_, _) => { if (!_closing) Close(); };
        Reload();
    }

    /// <summary>
    /// Reads through the list's index into _items; Reload keeps the two in step, so row 2 of the
    /// list is _items[2].
    /// </summary>
    private ClipboardItem? Selected => _list.SelectedIndex >= 0 ? _items[_list.SelectedIndex] : null;

    private void Reload()
    {
        // Snippets come first, so with MaxLabels or more snippets no history row is shown; history
        // is fetched at MaxLabels at most because Take would cut anything beyond that anyway.
        _items = _store.GetSnippets().Concat(_store.GetHistory(LabelAllocator.MaxLabels)).Take(LabelAllocator.MaxLabels).ToList();
        _list.ItemsSource = _items.Select((item, i) => $"{LabelAllocator.LabelFor(i)}  {item.Preview}").ToList();
        // Selects the first row so Enter works at once; an empty list gets -1, which makes
        // Selected null and PickSelected a no-op.
        _list.SelectedIndex = _items.Count > 0 ? 0 : -1;
        _list.Focus();
    }

    private void PickSelected()
    {
        if (Selected is not { } item) return;
        _pick(item);
        Close();
    }

    // Typing a row's label picks that row.
    private void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
    {
        if (_editing is not null) return;
        // Compares the typed text with each row's label; -1 is the fallback when no label matches,
        // for example a letter beyond the last row, and the input then goes on unhandled.
        var index = Enumerable.Range(0, _items.Count).FirstOrDefault(i => LabelAllocator.LabelFor(i) == e.Text, -1);
        if (index < 0) return;
        _list.SelectedIndex = index;
        PickSelected();
        e.Handled = true;
    }

    private void OnPreviewKeyDown(object sender, KeyEventArgs e)
    {
        // While editing, only Esc (leave without saving) and Ctrl+Enter (save) are taken; a plain
        // Enter returns unhandled so the text box, which accepts returns, inserts a newline.
        if (_editing is not null)
        {
            if (e.Key == Key.Escape) EndEdit();
            else if (e.Key == Key.Enter && Keyboard.Modifiers == ModifierKeys.Control) SaveEdit(_editing);
            else return;
            e.Handled = true;
            return;
        }

        var selected = Selected;
        switch (e.Key)
        {
            case Key.Escape:
                Close();
                break;
            case Key.Enter:
                PickSelected();
                break;
            // A case whose guard fails, such as Delete with nothing selected, falls to default and
            // leaves the key unhandled.
            case Key.Delete when selected is not null:
                _store.SoftDelete(selected.Id);
                Reload();
                break;
            // Only history rows can be promoted; Insert on a snippet falls to default.
            case Key.Insert when selected is { Kind: ItemKind.History }:
                _store.PromoteToSnippet(selected.Id);
                Reload();
                break;
            // Only text items open the editor, since the editor is filled from item.Text.
            case Key.F2 when selected is { ContentKind: ContentKind.Text }:
                BeginEdit(selected);
                break;
            default:
                return;
        }
        e.Handled = true;
    }

    private void BeginEdit(ClipboardItem item)
    {
        _editing = item;
        _editor.Text = item.Text;
        _list.Visibility = Visibility.Collapsed;
        _editor.Visibility = Visibility.Visible;
        _editor.Focus();
    }

    // Ctrl+Enter saves; the preview is rebuilt from the new text.
    private void SaveEdit(ClipboardItem item)
    {
        _store.UpdateText(item.Id, _editor.Text, PreviewBuilder.Build(_editor.Text));
        EndEdit();
        Reload();
    }

    private void EndEdit()
    {
        // Clearing _editing first puts the key handlers back into list mode before the list takes
        // focus.
        _editing = null;
        _editor.Visibility = Visibility.Collapsed;
        _list.Visibility = Visibility.Visible;
        _list.Focus();
    }
}
