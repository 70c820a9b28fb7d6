/*
 * Implements a spin control that steps through a read-only list of strings, keeping an integer
 * selected index and a display string in step with each other. Up/Down keys, the routed Increase
 * and Decrease commands and UI Automation all move the index, and the index setter pushes the
 * matching item into ValueString. Text typed into the template's text box is written to
 * ValueString when the box loses focus, and SynchronizeValueWithIndex maps it back to an index
 * when it matches an item. A TextValidation handler, or WPF validation errors on the text box, can
 * keep focus in the box while its text is invalid.
 */
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Collections.ObjectModel;

namespace JalreRio.Controls
{
    [TemplatePart(Name = PART_UpButton, Type = typeof(RepeatButton))]
    [TemplatePart(Name = PART_DownButton, Type = typeof(RepeatButton))]
    [TemplatePart(Name = PART_EditableTextBox, Type = typeof(TextBox))]
    public class DomainUpDown : Control
    {
        #region constants

        internal const string PART_UpButton = "PART_UpButton";
        internal const string PART_DownButton = "PART_DownButton";
        internal const string PART_EditableTextBox = "PART_EditableTextBox";
        private const int DefaultSelectedIndex = 0;

        #endregion

        #region data

        /// <summary>
        /// Backing store for SelectedIndex, kept as a plain field rather than a dependency
        /// property, so it can hold values outside the item range, such as 5 with three items.
        /// </summary>
        private int fSelectedIndex;

        #endregion

        #region Dependency Properties

        public static readonly DependencyProperty ItemsProperty =
            DependencyProperty.RegisterAttached("Items", typeof(System.Collections.ObjectModel.ReadOnlyCollection<string>),
                typeof(DomainUpDown), new PropertyMetadata(OnItemsChanged));

        /// <summary>
        /// A null ValueString fails ValidateValueString, so WPF rejects it on SetValue; the default
        /// is the empty string.
        /// </summary>
        public static readonly DependencyProperty ValueStringProperty =
            DependencyProperty.RegisterAttached("ValueString", typeof(string),
                typeof(DomainUpDown), new PropertyMetadata(string.Empty, new PropertyChangedCallback(OnValueStringChanged), new CoerceValueCallback(CoerceValueString)),
                new ValidateValueCallback(ValidateValueString));

        public static readonly DependencyProperty IsEditableProperty =
            DependencyProperty.Register("IsEditable", typeof(bool), typeof(DomainUpDown), new UIPropertyMetadata(true));

        #endregion

        #region Routed Events

        public static readonly RoutedEvent SelectedIndexChangedEvent =
            EventManager.RegisterRoutedEvent("SelectedIndexChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<int>), typeof(DomainUpDown));

        public static readonly RoutedEvent ValueStringChangedEvent =
            EventManager.RegisterRoutedEvent("ValueStringChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<string>), typeof(DomainUpDown));

        #endregion

        #region Constructor

        static DomainUpDown()
        {
            //This OverrideMetadata call tells the system that this element wants to provide a style that is different than its base class.
            InitializeCommands();

            // Registered with handledEventsToo set to true so the focus logic still runs when a
            // template part such as a button has already handled the mouse press.
            EventManager.RegisterClassHandler(typeof(DomainUpDown), Mouse.MouseDownEvent,
                new MouseButtonEventHandler(OnMouseLeftButtonDown), true);
            
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DomainUpDown), new FrameworkPropertyMetadata(typeof(DomainUpDown)));

            DomainUpDown.BorderBrushProperty.OverrideMetadata(typeof(DomainUpDown), new FrameworkPropertyMetadata(SystemColors.ControlLightBrush));

        }

        public DomainUpDown()
        {
            // We never want the control itself to get the focus
            IsTabStop = false;
        }

        #endregion

        #region SelectedIndex Property

        public int SelectedIndex
        {
            get
            {
                return fSelectedIndex;
            }
            set
            {
                // This early return also ends the re-entry that follows: setting ValueString below
                // runs SynchronizeValueWithIndex, which assigns the same index back and stops
                // here.
                if (fSelectedIndex == value)
                {
                    return;
                }

                int oldValue = fSelectedIndex;
                // The field must be updated before ValueString is set, or the re-entrant sync
                // would see the old index and raise a second change.
                fSelectedIndex = value;
                // Out-of-range indexes are stored and reported but leave ValueString unchanged;
                // with items {"a","b","c"}, setting 5 keeps the previous text.
                if ( ((Items != null) && Items.Count > 0) &&
                    (fSelectedIndex >= 0 && fSelectedIndex < Items.Count))
                    ValueString = Items[fSelectedIndex];

                RaiseEvent(new RoutedPropertyChangedEventArgs<int>(oldValue, value, SelectedIndexChangedEvent));
                // FromElement gives a peer only if automation has already created one, so the
                // property-change notice is skipped when no client is listening.
                DomainUpDownAutomationPeer peer = UIElementAutomationPeer.FromElement(this) as DomainUpDownAutomationPeer;
                if (peer != null)
                    peer.RaiseSelectedIndexChangedEvent(oldValue, value);
            }
        }

#endregion

        /// <summary>
        /// Lowest index OnDecrease will step to: 0 when there are items, otherwise -1 for both a
        /// null and an empty list.
        /// </summary>
        public int Minimum
        {
            get
            {
                return (((Items != null) && (Items.Count > 0)) ? 0 : -1);
            }
        }

        /// <summary>
        /// Highest index OnIncrease will step to: Count - 1, so three items give 2 and an empty
        /// list gives -1, the same as a null list.
        /// </summary>
        public int Maximum
        {
            get
            {
                return ((Items != null) ? Items.Count - 1 : -1);
            }
        }

// Items DependencyProperty
/// <summary>
/// Gets or sets the collection of values accessible by the spinner.
/// </summary>
         public ReadOnlyCollection<string> Items
         {
             get
             {
                 return (ReadOnlyCollection<string>)GetValue(ItemsProperty);
             }
             set
             {
                 SetValue(ItemsProperty, value);
             }

         }

        /// <summary>
        /// A new list keeps the current text and re-selects the item that equals it; if none
        /// matches, SelectedIndex keeps its old value even if it is now out of range.
        /// </summary>
        private static void OnItemsChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            DomainUpDown control = (DomainUpDown)obj;
            SynchronizeValueWithIndex(control, control.ValueString);
        }

// ValueString DependencyProperty

        public string ValueString
        {
            get
            {
                return (string) GetValue(ValueStringProperty);
            }
            set
            {
                SetValue(ValueStringProperty, value);
            }
        }

        /// <summary>
        /// Pushes the item at the current index into ValueString, with an empty string when the
        /// index is out of range.
        /// </summary>
        private void updateValueString()
        {
            string newvalue = IndexToString(SelectedIndex);
            SetValue(ValueStringProperty, newvalue);
        }
        /// <summary>
        /// Because Maximum is -1 for a null or empty list, this never indexes into a missing list
        /// and returns the empty string instead.
        /// </summary>
        protected virtual string IndexToString(int value)
        {
            if (value >= 0 && value <= Maximum)
                return Items[value];

            return string.Empty;            
        }

        /// <summary>
        /// Runs after every accepted ValueString change, including those made by the SelectedIndex
        /// setter, and re-selects the matching item before raising ValueStringChanged.
        /// </summary>
        private static void OnValueStringChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            DomainUpDown domainUpDown = (DomainUpDown)obj;

            var oldValue = (string)args.OldValue;
            var newValue = (string)args.NewValue;

            // The args are built first so that the string handed to the sync and the one raised to
            // listeners are the same value.
            RoutedPropertyChangedEventArgs<string> ev = new RoutedPropertyChangedEventArgs<string>(oldValue, newValue, ValueStringChangedEvent);
            SynchronizeValueWithIndex(domainUpDown, ev.NewValue);

            domainUpDown.OnValueStringChanged(ev);
        }

        /// <summary>
        /// Derived classes can override this to react to a new value or to suppress the routed
        /// event.
        /// </summary>
        protected virtual void OnValueStringChanged(RoutedPropertyChangedEventArgs<string> args)
        {
            this.RaiseEvent(args);
        }

        private static object CoerceValueString(DependencyObject element, object value)
        {
            return (string)value;
        }

        private static bool ValidateValueString(object value)
        {
            return value is string;
        }

// IsEditable DependencyProperty
/// <summary>
///  Gets or sets if the spinner is editable.
/// </summary>
         public bool IsEditable
         {
             get
             {
                 return (bool)GetValue(IsEditableProperty);
             }
             set
             {
                 SetValue(IsEditableProperty,value);
             }
         }

// SelectedIndexChanged Routed Event
/// <summary>
///  Event is raised when the selected index has changed.
/// </summary>
         public event RoutedPropertyChangedEventHandler<int> SelectedIndexChanged
         {
             add
             {
                 AddHandler(SelectedIndexChangedEvent,value);
             }
             remove
             {
                 RemoveHandler(SelectedIndexChangedEvent,value);
             }
         }

// ValueStringChanged Routed Event
/// <summary>
/// Event is raised when the value string has changed.
/// </summary>
         public event RoutedPropertyChangedEventHandler<string> ValueStringChanged
         {
             add
             {
                 AddHandler(ValueStringChangedEvent,value);
             }
             remove
             {
                 RemoveHandler(ValueStringChangedEvent, value);
             }
         }

        #region IncreaseCommand

        public static RoutedCommand IncreaseCommand
        {
            get
            {
                return fIncreaseCommand;
            }
        }

        private static RoutedCommand fIncreaseCommand;

        #endregion

        #region DecreaseCommand

        public static RoutedCommand DecreaseCommand
        {
            get
            {
                return fDecreaseCommand;
            }
        }

        private static RoutedCommand fDecreaseCommand;

        #endregion


// Initialize Commands
        private static void InitializeCommands()
        {
            // Up and Down keys are bound at class level to these commands, so every instance
            // handles them without per-instance bindings.
            fIncreaseCommand = new RoutedCommand("IncreaseCommand", typeof(DomainUpDown));
            CommandManager.RegisterClassCommandBinding(typeof(DomainUpDown),
                new CommandBinding(fIncreaseCommand, OnIncreaseCommand));
            CommandManager.RegisterClassInputBinding(typeof(DomainUpDown),
                new InputBinding(fIncreaseCommand, new KeyGesture(Key.Up)));

            fDecreaseCommand = new RoutedCommand("DecreaseCommand", typeof(DomainUpDown));
            CommandManager.RegisterClassCommandBinding(typeof(DomainUpDown),
                new CommandBinding(fDecreaseCommand, OnDecreaseCommand));
            CommandManager.RegisterClassInputBinding(typeof(DomainUpDown),
                new InputBinding(fDecreaseCommand, new KeyGesture(Key.Down)));
        }

// OnIncreaseCommand method
        private static void OnIncreaseCommand(object sender, ExecutedRoutedEventArgs e)
        {
            DomainUpDown control = sender as DomainUpDown;
            if (control != null)
            {
                control.OnIncrease();
            }
        }

// OnDecreaseCommand method
        private static void OnDecreaseCommand(object sender, ExecutedRoutedEventArgs e)
        {
            DomainUpDown control = sender as DomainUpDown;
            if (control != null)
            {
                control.OnDecrease();
            }
        }

        /// <summary>
        /// With items {"a","b","c"} and index 2, Maximum is 2, so nothing changes; from 0 the index
        /// goes to 1 and ValueString becomes "b".
        /// </summary>
        protected virtual void OnIncrease()
        {
            if (SelectedIndex < Maximum)
                SelectedIndex += 1;
        }

        /// <summary>
        /// Stops at Minimum, so with items present the index never goes below 0 through this path;
        /// with an index of -1 and items present, no step is taken.
        /// </summary>
        protected virtual void OnDecrease()
        {
            if (SelectedIndex > Minimum)
                SelectedIndex -= 1;
        }

        /// <summary>
        /// Does nothing until a template supplying a TextBox part has been applied.
        /// </summary>
        public void SelectAll()
        {
            if (fTextBox != null)
            {
                fTextBox.SelectAll();
            }
        }

        #region Method SynchronizeValueWithIndex

        /// <summary>
        /// Linear search for the first item equal to the string, so with duplicate entries the
        /// first one wins. A string matching no item leaves the index alone, and a null list or
        /// null string returns at once.
        /// </summary>
        private static void SynchronizeValueWithIndex(DomainUpDown control, string value)
        {
            if ((control == null) || (control.Items == null) || (value == null))
                return;

            int index = 0;
            foreach (string item in control.Items)
            {
                if (value.Equals(item))
                {                    
                    control.SelectedIndex = index;
                    return;
                }
                index++;
            }
        }
        #endregion

        #region Automation

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new DomainUpDownAutomationPeer(this);
        }

        #endregion
        #region Event handling

        /// <summary>
        /// Moves keyboard focus into the control on a click from outside; Handled is only set to
        /// true when Focus succeeds, and an earlier true value is kept.
        /// </summary>
        private static void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DomainUpDown control = (DomainUpDown)sender;

            if (!control.IsKeyboardFocusWithin)
            {
                e.Handled = control.Focus() || e.Handled;
            }
        }


        /// <summary>
        /// The preview phase runs before the key tunnels to the text box, so the arrows step the
        /// selection even while the text box has focus. Marking the key handled stops it there, so
        /// the class-level input bindings for the same keys do not also fire.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if (e.Key == Key.Down)
            {
                OnDecrease();
                e.Handled = true;
            }

            if (e.Key == Key.Up)
            {
                OnIncrease();
                e.Handled = true;
            }
        }
        #endregion

        #region code relative to the TextBox part

        public delegate void FocusDelegate();

        /// <summary>
        /// The template can change at run time, so handlers are detached from the previous text box
        /// before the new part is looked up; a part that is missing or not a TextBox leaves the
        /// field null.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            object part   = Template.FindName(PART_EditableTextBox, this);
            
            DetachTextBoxEvents();
            if (part is TextBox)
            {
                fTextBox = (TextBox)part;
                AttachTextBoxEvents();
            }
            else
                fTextBox = null;
        }

        private void AttachTextBoxEvents()
        {
            if (fTextBox == null)
                return;

            fTextBox.PreviewTextInput += new TextCompositionEventHandler(OnTextBoxPreviewTextInput);

            fTextBox.PreviewLostKeyboardFocus += new KeyboardFocusChangedEventHandler(OnTextBoxPreviewLostFocus);
            fTextBox.LostFocus += new RoutedEventHandler(OnTextBoxLostFocus);
        }

        private void DetachTextBoxEvents()
        {
            if (fTextBox == null)
                return;

            // Removal works with fresh delegate instances because delegates compare equal when
            // they have the same target and method.
            fTextBox.PreviewTextInput -= new TextCompositionEventHandler(OnTextBoxPreviewTextInput);
            fTextBox.PreviewLostKeyboardFocus -= new KeyboardFocusChangedEventHandler(OnTextBoxPreviewLostFocus);
            fTextBox.LostFocus -= new RoutedEventHandler(OnTextBoxLostFocus);
        }

        /// <summary>
        /// Handling the preview focus-loss event cancels the focus change, so an invalid entry
        /// keeps focus and is fully selected for retyping.
        /// </summary>
        private void OnTextBoxPreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (TextHasError())
            {
                e.Handled = true;
                fTextBox.SelectAll();
                return;
            }
        }

        private void OnTextBoxPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (IsEditable)
                e.Handled = false;
        }

        /// <summary>
        /// Commits typed text only when editable; text that matches no item is still stored in
        /// ValueString while SelectedIndex stays put.
        /// </summary>
        private void OnTextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            if (IsEditable)
                ValueString = fTextBox.Text;
        }

        /// <summary>
        /// This event is used to validate the text of the editable part
        /// before it loses the keyboard focus.
        /// </summary>
        public delegate void TextValidationEventHandler(object sender, TextValidationEventArgs e);
        public event TextValidationEventHandler TextValidation;

        /// <summary>
        /// Subscribers decide validity when any are attached. All of them share one args object, so
        /// the last HasError assigned wins. With no subscribers it falls back to WPF validation
        /// errors already attached to the text box, for example from binding rules.
        /// </summary>
        private bool TextHasError()
        {
            bool HasError;
            if (TextValidation != null)
            {
                TextValidationEventArgs args = new TextValidationEventArgs(fTextBox.Text);
                TextValidation(this, args);
                HasError = args.HasError;
            }
            else
            {
                HasError = Validation.GetHasError(fTextBox);
            }

            return HasError;
        }
        #endregion

        #region data
        private TextBox fTextBox;




        #endregion
    }

    /// <summary>
    /// Carries the text under test to TextValidation handlers and collects their verdict.
    /// </summary>
    public class TextValidationEventArgs
    {
        public TextValidationEventArgs(string val )
        {
            fValue = val;
            // HasError starts false, so a handler that leaves it unset accepts the text.
            HasError = false;
        }

        public string Value
        {
            get
            {
                return fValue;
            }
        }
        private string fValue;

        
        public bool HasError { get; set;}
    }



    /// <summary>
    /// Presents the selected index to UI Automation as a range value from Minimum to Maximum in
    /// steps of 1.
    /// </summary>
    public class DomainUpDownAutomationPeer : FrameworkElementAutomationPeer, IRangeValueProvider
    {
        public DomainUpDownAutomationPeer(DomainUpDown control) : base( control )
        {
        }

        public override object GetPattern(PatternInterface patternInterface)
        {
            if (patternInterface == PatternInterface.RangeValue)
            {
                return this;
            }

            return base.GetPattern(patternInterface);
        }

        /// <summary>
        /// Gets the name of the accessibility peer's element.
        /// </summary>
        /// <returns>The name of the peer element.</returns>
        protected override string GetClassNameCore()
        {
            return "DomainUpDown";
        }

        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.Spinner;
        }


        private DomainUpDown MyOwner
        {
            get { return (DomainUpDown)Owner; }
        }

        internal void RaiseSelectedIndexChangedEvent(int oldValue, int newValue)
        {
            // Index values are sent as doubles because the RangeValue pattern's Value property is
            // a double.
            RaisePropertyChangedEvent(RangeValuePatternIdentifiers.ValueProperty, (double)oldValue, (double)newValue);
        }

        #region IRangeValueProvider Members

        bool IRangeValueProvider.IsReadOnly
        {
            get { return !this.IsEnabled(); }
        }

        double IRangeValueProvider.LargeChange
        {
            get { return 1; }
        }

        double IRangeValueProvider.Maximum
        {
            get { return MyOwner.Maximum; }
        }

        double IRangeValueProvider.Minimum
        {
            get { return MyOwner.Minimum; }
        }

        void IRangeValueProvider.SetValue(double value)
        {
            if (!this.IsEnabled())
            {
                throw new ElementNotEnabledException();
            }

            // Fractional values are truncated by the int cast after the range check, so with three
            // items 1.7 selects index 1 while 2.5 exceeds Maximum 2 and throws. With an empty list
            // both bounds are -1, so only -1 is accepted.
            decimal decimalValue = (decimal)value;

            if (decimalValue < (decimal)MyOwner.Minimum ||
                decimalValue > (decimal)MyOwner.Maximum)
                throw new ArgumentOutOfRangeException("value");

            MyOwner.SelectedIndex = (int)decimalValue;
        }

        double IRangeValueProvider.SmallChange
        {
            get { return 1; }
        }

        double IRangeValueProvider.Value
        {
            get { return MyOwner.SelectedIndex; }
        }

        #endregion
    }
}
