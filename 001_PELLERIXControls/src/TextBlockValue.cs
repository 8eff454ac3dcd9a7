/*
 * Builds a TextBlock's text from several values through one composite format string.
 * MultiBindingTextBlock owns a collection of TextBlockValue elements, which XAML fills as its
 * content through Bindings. Whenever the collection changes, it hosts the elements as its visual
 * children and points each one's Label back at itself. A change to any item's Value or visibility
 * flags, or to StringFormat, calls buildString, which fills the format's slots in collection order
 * and sets Text.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;

namespace PELLERIX.Controls;

public class TextBlockValue : FrameworkElement
{
    /// <summary>
    /// Back-reference set by the owning MultiBindingTextBlock; while it is null, changes on this
    /// item rebuild nothing.
    /// </summary>
    public MultiBindingTextBlock Label { get; set; }

    public TextBlockValue()
    {
        Label = null;
    }

    public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value",
    typeof(object), typeof(TextBlockValue), new PropertyMetadata(null, (o, e) =>
    {
        if ((o as TextBlockValue).Label != null)
            (o as TextBlockValue).Label.buildString();
    }));

    public object Value
    {
        get { return GetValue(ValueProperty); }
        set { SetValue(ValueProperty, value); }
    }

    /// <summary>
    /// An item's value appears only while Visible, Visible2 and Visible3 are all true; otherwise
    /// its slot is filled with an empty string.
    /// </summary>
    public static readonly DependencyProperty VisibleProperty = DependencyProperty.Register("Visible",
    typeof(bool), typeof(TextBlockValue), new PropertyMetadata(true, (o, e) =>
        {
            if ((o as TextBlockValue).Label != null)
                (o as TextBlockValue).Label.buildString();
        }));

    public bool Visible
    {
        get { return (bool)GetValue(VisibleProperty); }
        set { SetValue(VisibleProperty, value); }
    }

    public static readonly DependencyProperty Visible2Property = DependencyProperty.Register("Visible2",
    typeof(bool), typeof(TextBlockValue), new PropertyMetadata(true, (o, e) =>
    {
        if ((o as TextBlockValue).Label != null)
            (o as TextBlockValue).Label.buildString();
    }));

    public bool Visible2
    {
        get { return (bool)GetValue(Visible2Property); }
        set { SetValue(Visible2Property, value); }
    }


    public static readonly DependencyProperty Visible3Property = DependencyProperty.Register("Visible3",
    typeof(bool), typeof(TextBlockValue), new PropertyMetadata(true, (o, e) =>
    {
        if ((o as TextBlockValue).Label != null)
            (o as TextBlockValue).Label.buildString();
    }));

    public bool Visible3
    {
        get { return (bool)GetValue(Visible3Property); }
        set { SetValue(Visible3Property, value); }
    }


}



[ContentProperty ("Bindings")]
public class MultiBindingTextBlock : TextBlock
{
    private VisualCollection _visualChildren;

    public MultiBindingTextBlock()
    {
        _visualChildren = new VisualCollection(this);
        _values.CollectionChanged += _bindings_CollectionChanged;
    }

    protected override int VisualChildrenCount
    {
        get { return _visualChildren.Count; }
    }

    protected override Visual GetVisualChild(int index)
    {
        if (index < 0 || index >= _visualChildren.Count)
        {
            throw new ArgumentOutOfRangeException();
        }

        return _visualChildren[index];
    }

    /// <summary>
    /// Rebuilds the whole child list on any change, so the order and the Label links follow the
    /// collection, and then refreshes the text.
    /// </summary>
    private void _bindings_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        _visualChildren.Clear();

        foreach (TextBlockValue item in _values)
        {
            _visualChildren.Add(item);
            item.Label = this;
        }

        buildString();
    }

    private ObservableCollection<TextBlockValue> _values = new ObservableCollection<TextBlockValue>();

    public ObservableCollection<TextBlockValue> Bindings
    {
        get { return _values; }
    }

    /// <summary>
    /// The default "{0}" expects exactly one item.
    /// </summary>
    public static readonly DependencyProperty StringFormatProperty = DependencyProperty.Register("StringFormat", typeof(string), typeof(MultiBindingTextBlock), new PropertyMetadata("{0}", (o, e) => { (o as MultiBindingTextBlock).buildString(); }));

    public string StringFormat
    {
        get { return (string)GetValue(StringFormatProperty); }
        set { SetValue(StringFormatProperty, value); }
    }

    internal void buildString()
    {
        if (StringFormat is null || StringFormat == "")
            return;

        // Counts every '{' character: "{0} of {1}" needs two items, "{0}{0}" also needs two, and
        // an escaped "{{" counts as two.
        var braceCount = 0;
        for (var i = 0; i < StringFormat.Length; i++)
        {
            if (StringFormat[i] == '{')

                braceCount += 1;
        }

        // On a mismatch, Text keeps its previous value and only a debug message is written.
        if (braceCount != _values.Count)
        {
            Debug.WriteLine("Unmatching StringFormat within MultiBinding");
            return;
        }

        var list = new List<object>();

        foreach (TextBlockValue item in _values)
        {
            if (item.Visible && item.Visible2 && item.Visible3)
            {
                list.Add(item.Value);
            }
            else
            {
                // An empty string keeps each later item at its own index instead of shifting it
                // down.
                list.Add("");
            }
        }

        // A format with no '{' and an empty collection passes the count check, yet Text is left as
        // it was.
        if (0 < list.Count)
        {
            try
            {
                // Any exception, such as the FormatException from "{1}" with a single item, is
                // caught and leaves Text unchanged.
                Text = String.Format(StringFormat, list.ToArray());
            }
            catch (Exception exc)
            {
                Debug.WriteLine(exc.Message);
            }
        }
    }
}
