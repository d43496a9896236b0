using System.Windows;
using System.Windows.Input;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKitWpf.Commands;

namespace Obtanix.ToolKitWpf.ToolDesigner
{
  /// <summary>
  /// Binds the arrow keys to moving and resizing the selected designer controls. Plain arrows move
  /// by the default step, Ctrl moves by the precise step, Shift resizes by the default step, and
  /// Ctrl with Shift resizes by the precise step.
  /// </summary>
  internal class MoveResize:BaseCommandsAdapter
  {
    #region Private Members

    /// <summary>
    /// handle to create new generic move up command
    /// </summary>
    private static RoutedCommand _moveUpCommand = new RoutedCommand("MoveUp", typeof(UIElement));
    /// <summary>
    /// handle to create new generic move down command
    /// </summary>
    private static RoutedCommand _moveDownCommand = new RoutedCommand("MoveDown", typeof(UIElement));
    /// <summary>
    /// handle to create new generic move left command
    /// </summary>
    private static RoutedCommand _moveLeftCommand = new RoutedCommand("MoveLeft", typeof(UIElement));
    /// <summary>
    /// handle to create new generic move right command
    /// </summary>
    private static RoutedCommand _moveRightCommand = new RoutedCommand("MoveRight", typeof(UIElement));

    /// <summary>
    /// handle to create new generic precise move up command
    /// </summary>
    private static RoutedCommand _preciseMoveUpCommand = new RoutedCommand("PreciseMoveUp", typeof(UIElement));
    /// <summary>
    /// handle to create new precise generic move down command
    /// </summary>
    private static RoutedCommand _preciseMoveDownCommand = new RoutedCommand("PreciseMoveDown", typeof(UIElement));
    /// <summary>
    /// handle to create new precise generic move left command
    /// </summary>
    private static RoutedCommand _preciseMoveLeftCommand = new RoutedCommand("PreciseMoveLeft", typeof(UIElement));
    /// <summary>
    /// handle to create new precise generic move right command
    /// </summary>
    private static RoutedCommand _preciseMoveRightCommand = new RoutedCommand("PreciseMoveRight", typeof(UIElement));

    /// <summary>
    /// handle to create new generic increase height command
    /// </summary>
    private static RoutedCommand _increaseHeightCommand = new RoutedCommand("IncreaseHeight", typeof(UIElement));
    /// <summary>
    /// handle to create new generic decrease height command
    /// </summary>
    private static RoutedCommand _decreaseHeightCommand = new RoutedCommand("DecreaseHeight", typeof(UIElement));
    /// <summary>
    /// handle to create new generic increase width command
    /// </summary>
    private static RoutedCommand _increaseWidthCommand = new RoutedCommand("IncreaseWidth", typeof(UIElement));
    /// <summary>
    /// handle to create new generic decrease width command
    /// </summary>
    private static RoutedCommand _decreaseWidthCommand = new RoutedCommand("DecreaseWidth", typeof(UIElement));

    /// <summary>
    /// handle to create new generic increase height precisely command
    /// </summary>
    private static RoutedCommand _increaseHeightPreciselyCommand = new RoutedCommand("IncreaseHeightPrecisely", typeof(UIElement));
    /// <summary>
    /// handle to create new generic decrease height precisely command
    /// </summary>
    private static RoutedCommand _decreaseHeightPreciselyCommand = new RoutedCommand("DecreaseHeightPrecisely", typeof(UIElement));
    /// <summary>
    /// handle to create new generic increase width precisely command
    /// </summary>
    private static RoutedCommand _increaseWidthPreciselyCommand = new RoutedCommand("IncreaseWidthPrecisely", typeof(UIElement));
    /// <summary>
    /// handle to create new generic decrease width precisely command
    /// </summary>
    private static RoutedCommand _decreaseWidthPreciselyCommand = new RoutedCommand("DecreaseWidthPrecisely", typeof(UIElement));

    /// <summary>
    /// handle for SelectionService object
    /// </summary>
    private readonly SelectionService _selectionService;
    /// <summary>
    /// Used by the Ctrl variants, so one press moves or resizes by one unit.
    /// </summary>
    private const int PreciseIncrement = 1;
    /// <summary>
    /// Used by the plain and Shift variants. Five presses of a plain arrow move a control 25 units,
    /// while the same with Ctrl moves it 5.
    /// </summary>
    private const int DefaultIncrement = 5;
    #endregion
    #region Contructor
    /// <summary>
    /// The selection service is stored before any binding is created, because every binding's
    /// predicate and execute method reads the current selection from it.
    /// </summary>
    internal MoveResize(System.Windows.Window window, SelectionService selectionService):base(window)
    {
      _selectionService = selectionService;
      // All sixteen bindings are created eagerly here. The lazy getters below therefore only build
      // a binding after Dispose has cleared the fields. Every binding shares the single
      // CanExecuteMoveResize predicate.
      _moveUpCommandBinding = new RelayCommandBinding(_moveUpCommand, ExecuteMoveUp, CanExecuteMoveResize);
      _moveDownCommandBinding = new RelayCommandBinding(_moveDownCommand, ExecuteMoveDown, CanExecuteMoveResize);
      _moveLeftCommandBinding = new RelayCommandBinding(_moveLeftCommand, ExecuteMoveLeft, CanExecuteMoveResize);
      _moveRightCommandBinding = new RelayCommandBinding(_moveRightCommand, ExecuteMoveRight, CanExecuteMoveResize);

      _preciseMoveUpCommandBinding = new RelayCommandBinding(_preciseMoveUpCommand, ExecutePreciseMoveUp, CanExecuteMoveResize);
      _preciseMoveDownCommandBinding = new RelayCommandBinding(_preciseMoveDownCommand, ExecutePreciseMoveDown, CanExecuteMoveResize);
      _preciseMoveLeftCommandBinding = new RelayCommandBinding(_preciseMoveLeftCommand, ExecutePreciseMoveLeft, CanExecuteMoveResize);
      _preciseMoveRightCommandBinding = new RelayCommandBinding(_preciseMoveRightCommand, ExecutePreciseMoveRight, CanExecuteMoveResize);

      _increaseHeightCommandBinding = new RelayCommandBinding(_increaseHeightCommand, ExecuteIncreaseHeight, CanExecuteMoveResize);
      _decreaseHeightCommandBinding = new RelayCommandBinding(_decreaseHeightCommand, ExecuteDecreaseHeight, CanExecuteMoveResize);
      _increaseWidthCommandBinding = new RelayCommandBinding(_increaseWidthCommand, ExecuteIncreaseWidth, CanExecuteMoveResize);
      _decreaseWidthCommandBinding = new RelayCommandBinding(_decreaseWidthCommand, ExecuteDecreaseWidth, CanExecuteMoveResize);

      _increaseHeightPreciselyCommandBinding = new RelayCommandBinding(_increaseHeightPreciselyCommand, ExecuteIncreaseHeightPrecisely, CanExecuteMoveResize);
      _decreaseHeightPreciselyCommandBinding = new RelayCommandBinding(_decreaseHeightPreciselyCommand, ExecuteDecreaseHeightPrecisely, CanExecuteMoveResize);
      _increaseWidthPreciselyCommandBinding = new RelayCommandBinding(_increaseWidthPreciselyCommand, ExecuteIncreaseWidthPrecisely, CanExecuteMoveResize);
      _decreaseWidthPreciselyCommandBinding = new RelayCommandBinding(_decreaseWidthPreciselyCommand, ExecuteDecreaseWidthPrecisely, CanExecuteMoveResize);
    }

    
    /// <summary>
    /// The base class is disposed first and the binding fields are released afterwards. The null
    /// check on the first field makes a second Dispose call return early. Every field is assigned
    /// together in the constructor and nulled together here, so that one field stands for all
    /// sixteen.
    /// </summary>
    public override void Dispose()
    {
      base.Dispose();
      // This check must stay ahead of the property accesses below. Each property rebuilds its
      // binding when the field is null, so without the check a repeated Dispose would create fresh
      // bindings only to dispose them.
      if (_moveUpCommandBinding==null) return;
      MoveUpCommandBinding.Dispose();
      MoveDownCommandBinding.Dispose();
      MoveLeftCommandBinding.Dispose();
      MoveRightCommandBinding.Dispose();

      PreciseMoveUpCommandBinding.Dispose();
      PreciseMoveDownCommandBinding.Dispose();
      PreciseMoveLeftCommandBinding.Dispose();
      PreciseMoveRightCommandBinding.Dispose();

      IncreaseHeightCommandBinding.Dispose();
      DecreaseHeightCommandBinding.Dispose();
      IncreaseWidthCommandBinding.Dispose();
      DecreaseWidthCommandBinding.Dispose();

      IncreaseHeightPreciselyCommandBinding.Dispose();
      DecreaseHeightPreciselyCommandBinding.Dispose();
      IncreaseWidthPreciselyCommandBinding.Dispose();
      DecreaseWidthPreciselyCommandBinding.Dispose();

      // The fields are nulled after their bindings are disposed, so a disposed binding is never
      // handed out again. If AddCommandBindings or RemoveCommandBindings runs after this point,
      // the properties create new bindings.
      _moveUpCommandBinding = null;
      _moveDownCommandBinding = null;
      _moveLeftCommandBinding = null;
      _moveRightCommandBinding = null;
      _preciseMoveUpCommandBinding = null;
      _preciseMoveDownCommandBinding = null;
      _preciseMoveLeftCommandBinding = null;
      _preciseMoveRightCommandBinding = null;
      _increaseHeightCommandBinding = null;
      _decreaseHeightCommandBinding = null;
      _increaseWidthCommandBinding = null;
      _decreaseWidthCommandBinding = null;
      _increaseHeightPreciselyCommandBinding = null;
      _decreaseHeightPreciselyCommandBinding = null;
      _increaseWidthPreciselyCommandBinding = null;
      _decreaseWidthPreciselyCommandBinding = null;
    }
    #endregion
    #region Public Members
    /// <summary>
    /// object for relay command for move up command
    /// </summary>
    private RelayCommandBinding _moveUpCommandBinding;
    /// <summary>
    /// object for relay command for move up command
    /// </summary>
    private RelayCommandBinding MoveUpCommandBinding
    {
      get
      {
        // The binding is created on demand if the field was cleared by Dispose. It uses the same
        // command, handler and predicate as the constructor, so the two places must be kept in
        // step.
        if (_moveUpCommandBinding == null)
        {
          _moveUpCommandBinding = new Commands.RelayCommandBinding(_moveUpCommand, ExecuteMoveUp, CanExecuteMoveResize);
        }
        return _moveUpCommandBinding;
      }
    }
    /// <summary>
    /// object for relay command for move down command
    /// </summary>
    private RelayCommandBinding _moveDownCommandBinding;
    /// <summary>
    /// object for relay command for move down command
    /// </summary>
    private RelayCommandBinding MoveDownCommandBinding
    {
      get
      {
        if (_moveDownCommandBinding == null)
        {
          _moveDownCommandBinding = new Commands.RelayCommandBinding(_moveDownCommand, ExecuteMoveDown, CanExecuteMoveResize);
        }
        return _moveDownCommandBinding;
      }
    }
    /// <summary>
    /// object for relay command for move left command
    /// </summary>
    private RelayCommandBinding _moveLeftCommandBinding;
    /// <summary>
    /// object for relay command for move left command
    /// </summary>
    private RelayCommandBinding MoveLeftCommandBinding
    {
      get
      {
        if (_moveLeftCommandBinding == null)
        {
          _moveLeftCommandBinding = new Commands.RelayCommandBinding(_moveLeftCommand, ExecuteMoveLeft, CanExecuteMoveResize);
        }
        return _moveLeftCommandBinding;
      }
    }
    /// <summary>
    /// object for relay command for move right command
    /// </summary>
    private RelayCommandBinding _moveRightCommandBinding;
    /// <summary>
    /// object for relay command for move right command
    /// </summary>
    private RelayCommandBinding MoveRightCommandBinding
    {
      get
      {
        if (_moveRightCommandBinding == null)
        {
          _moveRightCommandBinding = new Commands.RelayCommandBinding(_moveRightCommand, ExecuteMoveRight, CanExecuteMoveResize);
        }
        return _moveRightCommandBinding;
      }
    }

    /// <summary>
    /// object for relay command for precise move up command
    /// </summary>
    private RelayCommandBinding _preciseMoveUpCommandBinding;
    /// <summary>
    /// object for relay command for precise move up command
    /// </summary>
    private RelayCommandBinding PreciseMoveUpCommandBinding
    {
      get
      {
        if (_preciseMoveUpCommandBinding == null)
        {
          _preciseMoveUpCommandBinding = new Commands.RelayCommandBinding(_preciseMoveUpCommand, ExecutePreciseMoveUp, CanExecuteMoveResize);
        }
        return _preciseMoveUpCommandBinding;
      }
    }
    /// <summary>
    /// object for relay command for precise move down command
    /// </summary>
    private RelayCommandBinding _preciseMoveDownCommandBinding;
    /// <summary>
    /// object for relay command for precise move down command
    /// </summary>
    private RelayCommandBinding PreciseMoveDownCommandBinding
    {
      get
      {
        if (_preciseMoveDownCommandBinding == null)
        {
          _preciseMoveDownCommandBinding = new Commands.RelayCommandBinding(_preciseMoveDownCommand, ExecutePreciseMoveDown, CanExecuteMoveResize);
        }
        return _preciseMoveDownCommandBinding;
      }
    }
    /// <summary>
    /// object for relay command for precise move left command
    /// </summary>
    private RelayCommandBinding _preciseMoveLeftCommandBinding;
    /// <summary>
    /// object for relay command for precise move left command
    /// </summary>
    private RelayCommandBinding PreciseMoveLeftCommandBinding
    {
      get
      {
        if (_preciseMoveLeftCommandBinding == null)
        {
          _preciseMoveLeftCommandBinding = new Commands.RelayCommandBinding(_preciseMoveLeftCommand, ExecutePreciseMoveLeft, CanExecuteMoveResize);
        }
        return _preciseMoveLeftCommandBinding;
      }
    }
    /// <summary>
    /// object for relay command for precise move right command
    /// </summary>
    private RelayCommandBinding _preciseMoveRightCommandBinding;
    /// <summary>
    /// object for relay command for precise move right command
    /// </summary>
    private RelayCommandBinding PreciseMoveRightCommandBinding
    {
      get
      {
        if (_preciseMoveRightCommandBinding == null)
        {
          _preciseMoveRightCommandBinding = new Commands.RelayCommandBinding(_preciseMoveRightCommand, ExecutePreciseMoveRight, CanExecuteMoveResize);
        }
        return _preciseMoveRightCommandBinding;
      }
    }

    /// <summary>
    /// object for relay command for increase height command
    /// </summary>
    private RelayCommandBinding _increaseHeightCommandBinding;
    /// <summary>
    /// object for relay command for increase height command
    /// </summary>
    private RelayCommandBinding IncreaseHeightCommandBinding
    {
      get
      {
        if (_increaseHeightCommandBinding == null)
        {
          // Lazy creation here mirrors the constructor's binding for this command. If the handler
          // or predicate changes in one place, it must change in the other.
          _increaseHeightCommandBinding =
            new Commands.RelayCommandBinding(_increaseHeightCommand, ExecuteIncreaseHeight, CanExecuteMoveResize);
        }
        return _increaseHeightCommandBinding;
      }
    }
    /// <summary>
    /// object for relay command for decrease height command
    /// </summary>
    private RelayCommandBinding _decreaseHeightCommandBinding;
    /// <summary>
    /// object for relay command for decrease height command
    /// </summary>
    private RelayCommandBinding DecreaseHeightCommandBinding
    {
      get
      {
        if (_decreaseHeightCommandBinding == null)
        {
          _decreaseHeightCommandBinding =
            new Commands.RelayCommandBinding(_decreaseHeightCommand, ExecuteDecreaseHeight, CanExecuteMoveResize);
        }
        return _decreaseHeightCommandBinding;
      }
    }
    /// <summary>
    /// object for relay command for increase width command
    /// </summary>
    private RelayCommandBinding _increaseWidthCommandBinding;
    /// <summary>
    /// object for relay command for increase width command
    /// </summary>
    private RelayCommandBinding IncreaseWidthCommandBinding
    {
      get
      {
        if (_increaseWidthCommandBinding == null)
        {
          _increaseWidthCommandBinding = new Commands.RelayCommandBinding(_increaseWidthCommand, ExecuteIncreaseWidth, CanExecuteMoveResize);
        }
        return _increaseWidthCommandBinding;
      }
    }
    /// <summary>
    /// object for relay command for decrease width command
    /// </summary>
    private RelayCommandBinding _decreaseWidthCommandBinding;
    /// <summary>
    /// object for relay command for decrease width command
    /// </summary>
    private RelayCommandBinding DecreaseWidthCommandBinding
    {
      get
      {
        if (_decreaseWidthCommandBinding == null)
        {
          _decreaseWidthCommandBinding =
            new Commands.RelayCommandBinding(_decreaseWidthCommand, ExecuteDecreaseWidth, CanExecuteMoveResize);
        }
        return _decreaseWidthCommandBinding;
      }
    }
    /// <summary>
    /// object for relay command for precise increase height command
    /// </summary>
    private RelayCommandBinding _increaseHeightPreciselyCommandBinding;
    /// <summary>
    /// object for relay command for precise increase height command
    /// </summary>
    private RelayCommandBinding IncreaseHeightPreciselyCommandBinding
    {
      get
      {
        if (_increaseHeightPreciselyCommandBinding == null)
        {
          _increaseHeightPreciselyCommandBinding =
            new Commands.RelayCommandBinding(_increaseHeightPreciselyCommand, ExecuteIncreaseHeightPrecisely, CanExecuteMoveResize);
        }
        return _increaseHeightPreciselyCommandBinding;
      }
    }
    /// <summary>
    /// object for relay command for precise decrease height command
    /// </summary>
    private RelayCommandBinding _decreaseHeightPreciselyCommandBinding;
    /// <summary>
    /// object for relay command for precise decrease height command
    /// </summary>
    private RelayCommandBinding DecreaseHeightPreciselyCommandBinding
    {
      get
      {
        if (_decreaseHeightPreciselyCommandBinding == null)
        {
          _decreaseHeightPreciselyCommandBinding =
            new Commands.RelayCommandBinding(_decreaseHeightPreciselyCommand, ExecuteDecreaseHeightPrecisely, CanExecuteMoveResize);
        }
        return _decreaseHeightPreciselyCommandBinding;
      }
    }
    /// <summary>
    /// object for relay command for precise increase width command
    /// </summary>
    private RelayCommandBinding _increaseWidthPreciselyCommandBinding;
    /// <summary>
    /// object for relay command for precise increase width command
    /// </summary>
    private RelayCommandBinding IncreaseWidthPreciselyCommandBinding
    {
      get
      {
        if (_increaseWidthPreciselyCommandBinding == null)
        {
          _increaseWidthPreciselyCommandBinding =
            new Commands.RelayCommandBinding(_increaseWidthPreciselyCommand, ExecuteIncreaseWidthPrecisely, CanExecuteMoveResize);
        }
        return _increaseWidthPreciselyCommandBinding;
      }
    }
    /// <summary>
    /// object for relay command for precise decrease width command
    /// </summary>
    private RelayCommandBinding _decreaseWidthPreciselyCommandBinding;
    /// <summary>
    /// object for relay command for precise decrease width command
    /// </summary>
    private RelayCommandBinding DecreaseWidthPreciselyCommandBinding
    {
      get
      {
        if (_decreaseWidthPreciselyCommandBinding == null)
        {
          _decreaseWidthPreciselyCommandBinding =
            new Commands.RelayCommandBinding(_decreaseWidthPreciselyCommand, ExecuteDecreaseWidthPrecisely, CanExecuteMoveResize);
        }
        return _decreaseWidthPreciselyCommandBinding;
      }
    }



    /// <summary>
    /// handle to set generic move resize input bindings list
    /// </summary>
    public static InputBindingCollection MoveResizeInputBindings = new InputBindingCollection(new System.Collections.Generic.List<InputBinding>()
    {
      new InputBinding(_moveUpCommand, new KeyGesture(Key.Up)),
      new InputBinding(_moveDownCommand, new KeyGesture(Key.Down)),
      new InputBinding(_moveLeftCommand,  new KeyGesture(Key.Left)),
      new InputBinding(_moveRightCommand,  new KeyGesture(Key.Right)),

      new InputBinding(_preciseMoveUpCommand, new KeyGesture(Key.Up, ModifierKeys.Control)),
      new InputBinding(_preciseMoveDownCommand, new KeyGesture(Key.Down, ModifierKeys.Control)),
      new InputBinding(_preciseMoveLeftCommand, new KeyGesture(Key.Left, ModifierKeys.Control)),
      new InputBinding(_preciseMoveRightCommand, new KeyGesture(Key.Right, ModifierKeys.Control)),

      new InputBinding(_increaseHeightCommand, new KeyGesture(Key.Down, ModifierKeys.Shift)),
      new InputBinding(_decreaseHeightCommand,  new KeyGesture(Key.Up, ModifierKeys.Shift)),
      new InputBinding(_increaseWidthCommand,  new KeyGesture(Key.Right, ModifierKeys.Shift)),
      new InputBinding(_decreaseWidthCommand, new KeyGesture(Key.Left, ModifierKeys.Shift)),

      new InputBinding(_increaseHeightPreciselyCommand, new KeyGesture(Key.Down, ModifierKeys.Control|ModifierKeys.Shift)),
      new InputBinding(_decreaseHeightPreciselyCommand, new KeyGesture(Key.Up, ModifierKeys.Control | ModifierKeys.Shift)),
      new InputBinding(_increaseWidthPreciselyCommand, new KeyGesture(Key.Right, ModifierKeys.Control|ModifierKeys.Shift)),
      new InputBinding(_decreaseWidthPreciselyCommand, new KeyGesture(Key.Left, ModifierKeys.Control | ModifierKeys.Shift))
    });
    #endregion
    #region Private Members
    /// <summary>
    /// method to evaluate whether move resize command can be executed
    /// </summary>
    private bool CanExecuteMoveResize(object parameter)
    {
      // Every command in this class shares this test, so all sixteen are disabled while nothing is
      // selected, and no execute method runs on an empty selection. The selection array is read
      // again on each query, so the result follows the selection as it changes.
      return _selectionService.CurrentSelectedControlDescriptors.Length > 0;
    }
    /// <summary>
    /// method to execute move up command
    /// </summary>
    private void ExecuteMoveUp(object parameter)
    {
      // Every selected control is shifted by the same amount, so the positions of a multi-control
      // selection relative to each other are preserved.
      foreach (IControlDescriptor controlDescriptor in _selectionService.CurrentSelectedControlDescriptors)
      {
        // The location is not clamped, so repeated presses can move a control to negative
        // coordinates. A Y of 2 moved up by 5 becomes -3. Only the size commands keep a lower
        // bound of zero.
        controlDescriptor.Location = new SerializablePoint(controlDescriptor.Location.X, controlDescriptor.Location.Y - DefaultIncrement);
      }
    }
    /// <summary>
    /// method to execute move down command
    /// </summary>
    private void ExecuteMoveDown(object parameter)
    {
      foreach (IControlDescriptor controlDescriptor in _selectionService.CurrentSelectedControlDescriptors)
      {
        controlDescriptor.Location = new SerializablePoint(controlDescriptor.Location.X, controlDescriptor.Location.Y + DefaultIncrement);
      }
    }
    /// <summary>
    /// method to execute move left command
    /// </summary>
    private void ExecuteMoveLeft(object parameter)
    {
      foreach (IControlDescriptor controlDescriptor in _selectionService.CurrentSelectedControlDescriptors)
      {
        controlDescriptor.Location = new SerializablePoint(controlDescriptor.Location.X - DefaultIncrement, controlDescriptor.Location.Y);
      }
    }
    /// <summary>
    /// method to execute move right command
    /// </summary>
    private void ExecuteMoveRight(object parameter)
    {
      foreach (IControlDescriptor controlDescriptor in _selectionService.CurrentSelectedControlDescriptors)
      {
        controlDescriptor.Location = new SerializablePoint(controlDescriptor.Location.X + DefaultIncrement, controlDescriptor.Location.Y);
      }
    }

    /// <summary>
    /// method to execute precise move up command
    /// </summary>
    private void ExecutePreciseMoveUp(object parameter)
    {
      // The Ctrl variant of move up changes Y by one unit only, and like the plain move it has no
      // lower bound.
      foreach (IControlDescriptor controlDescriptor in _selectionService.CurrentSelectedControlDescriptors)
      {
        controlDescriptor.Location = new SerializablePoint(controlDescriptor.Location.X, controlDescriptor.Location.Y - PreciseIncrement);
      }
    }

    /// <summary>
    /// method to execute precise move down command
    /// </summary>
    private void ExecutePreciseMoveDown(object parameter)
    {
      foreach (IControlDescriptor controlDescriptor in _selectionService.CurrentSelectedControlDescriptors)
      {
        controlDescriptor.Location = new SerializablePoint(controlDescriptor.Location.X, controlDescriptor.Location.Y + PreciseIncrement);
      }
    }

    /// <summary>
    /// method to execute precise move left command
    /// </summary>
    private void ExecutePreciseMoveLeft(object parameter)
    {
      foreach (IControlDescriptor controlDescriptor in _selectionService.CurrentSelectedControlDescriptors)
      {
        controlDescriptor.Location = new SerializablePoint(controlDescriptor.Location.X - PreciseIncrement, controlDescriptor.Location.Y);
      }
    }

    /// <summary>
    /// method to execute precise move right command
    /// </summary>
    private void ExecutePreciseMoveRight(object parameter)
    {
      foreach (IControlDescriptor controlDescriptor in _selectionService.CurrentSelectedControlDescriptors)
      {
        controlDescriptor.Location = new SerializablePoint(controlDescriptor.Location.X + PreciseIncrement, controlDescriptor.Location.Y);
      }
    }

    /// <summary>
    /// method to execute increase height command
    /// </summary>
    private void ExecuteIncreaseHeight(object parameter)
    {
      foreach (IControlDescriptor controlDescriptor in _selectionService.CurrentSelectedControlDescriptors)
      {
        // Only the height changes, and the location stays where it was, so a control grows
        // downward from its top edge. No upper bound is applied.
        controlDescriptor.Size = new SerializableSize(controlDescriptor.Size.Width, controlDescriptor.Size.Height + DefaultIncrement);
      }
    }

    /// <summary>
    /// method to execute decrease height command
    /// </summary>
    private void ExecuteDecreaseHeight(object parameter)
    {
      foreach (IControlDescriptor controlDescriptor in _selectionService.CurrentSelectedControlDescriptors)
      {
        // The height is clamped at zero rather than allowed to go negative, so a size never drops
        // below zero. For example, a height of 3 minus the step of 5 gives -2, which becomes 0. A
        // height already at 0 stays 0 on every further press, and the width is passed through
        // unchanged.
        controlDescriptor.Size = new SerializableSize(controlDescriptor.Size.Width, controlDescriptor.Size.Height - DefaultIncrement < 0 ? 0 : controlDescriptor.Size.Height - DefaultIncrement);
      }
    }
    /// <summary>
    /// method to execute increase width command
    /// </summary>
    private void ExecuteIncreaseWidth(object parameter)
    {
      foreach (IControlDescriptor controlDescriptor in _selectionService.CurrentSelectedControlDescriptors)
      {
        // Only the width changes, so the control grows to the right from its left edge. No upper
        // bound is applied.
        controlDescriptor.Size = new SerializableSize(controlDescriptor.Size.Width + DefaultIncrement, controlDescriptor.Size.Height);
      }
    }

    /// <summary>
    /// method to execute decrease width command
    /// </summary>
    private void ExecuteDecreaseWidth(object parameter)
    {
      foreach (IControlDescriptor controlDescriptor in _selectionService.CurrentSelectedControlDescriptors)
      {
        // The width is clamped at zero the same way as the height in the decrease height command.
        // A width of 4 minus 5 gives -1, which becomes 0. The subtraction is evaluated twice, once
        // for the test and once for the result, so both must use the same increment if either is
        // changed.
        controlDescriptor.Size = new SerializableSize(controlDescriptor.Size.Width - DefaultIncrement < 0 ? 0 : controlDescriptor.Size.Width - DefaultIncrement, controlDescriptor.Size.Height);
      }
    }

     /// <summary>
    /// method to execute precise increase height command
    /// </summary>
    private void ExecuteIncreaseHeightPrecisely(object parameter)
    {
      foreach (IControlDescriptor controlDescriptor in _selectionService.CurrentSelectedControlDescriptors)
      {
        // The Ctrl and Shift variant grows the height by one unit, with no upper bound.
        controlDescriptor.Size = new SerializableSize(controlDescriptor.Size.Width, controlDescriptor.Size.Height + PreciseIncrement);
      }
    }

    /// <summary>
    /// method to execute precise decrease height command
    /// </summary>
    private void ExecuteDecreaseHeightPrecisely(object parameter)
    {
      foreach (IControlDescriptor controlDescriptor in _selectionService.CurrentSelectedControlDescriptors)
      {
        // The precise step of 1 is clamped at zero too. A height of 0 would become -1 and is kept
        // at 0, while a height of 1 becomes 0.
        controlDescriptor.Size = new SerializableSize(controlDescriptor.Size.Width, controlDescriptor.Size.Height - PreciseIncrement < 0 ? 0 : controlDescriptor.Size.Height - PreciseIncrement);
      }
    }
    /// <summary>
    /// method to execute precise increase width command
    /// </summary>
    private void ExecuteIncreaseWidthPrecisely(object parameter)
    {
      foreach (IControlDescriptor controlDescriptor in _selectionService.CurrentSelectedControlDescriptors)
      {
        // The Ctrl and Shift variant grows the width by one unit, with no upper bound.
        controlDescriptor.Size = new SerializableSize(controlDescriptor.Size.Width + PreciseIncrement, controlDescriptor.Size.Height);
      }
    }

    /// <summary>
    /// method to execute precise decrease width command
    /// </summary>
    private void ExecuteDecreaseWidthPrecisely(object parameter)
    {
      foreach (IControlDescriptor controlDescriptor in _selectionService.CurrentSelectedControlDescriptors)
      {
        // The precise width decrease is clamped at zero like the other decreases. A width of 0
        // stays 0, and a width of 7 becomes 6.
        controlDescriptor.Size = new SerializableSize(controlDescriptor.Size.Width - PreciseIncrement < 0 ? 0 : controlDescriptor.Size.Width - PreciseIncrement, controlDescriptor.Size.Height);
      }
    }

    /// <summary>
    /// Registers all sixteen bindings with the window through the base class. The properties are
    /// used rather than the fields, so a binding cleared by Dispose is rebuilt instead of passing
    /// null.
    /// </summary>
    internal override void AddCommandBindings()
    {
      AddCommandBinding(MoveUpCommandBinding);
      AddCommandBinding(MoveDownCommandBinding);
      AddCommandBinding(MoveLeftCommandBinding);
      AddCommandBinding(MoveRightCommandBinding);

      AddCommandBinding(PreciseMoveUpCommandBinding);
      AddCommandBinding(PreciseMoveDownCommandBinding);
      AddCommandBinding(PreciseMoveLeftCommandBinding);
      AddCommandBinding(PreciseMoveRightCommandBinding);

      AddCommandBinding(IncreaseHeightCommandBinding);
      AddCommandBinding(DecreaseHeightCommandBinding);
      AddCommandBinding(IncreaseWidthCommandBinding);
      AddCommandBinding(DecreaseWidthCommandBinding);

      AddCommandBinding(IncreaseHeightPreciselyCommandBinding);
      AddCommandBinding(DecreaseHeightPreciselyCommandBinding);
      AddCommandBinding(IncreaseWidthPreciselyCommandBinding);
      AddCommandBinding(DecreaseWidthPreciselyCommandBinding);
    }

    /// <summary>
    /// Unregisters the same sixteen bindings that AddCommandBindings registers. Because the
    /// properties return the same instances that were added, removal finds them, as long as Dispose
    /// has not run in between.
    /// </summary>
    internal override void RemoveCommandBindings()
    {
      RemoveCommandBinding(MoveUpCommandBinding);
      RemoveCommandBinding(MoveDownCommandBinding);
      RemoveCommandBinding(MoveLeftCommandBinding);
      RemoveCommandBinding(MoveRightCommandBinding);

      RemoveCommandBinding(PreciseMoveUpCommandBinding);
      RemoveCommandBinding(PreciseMoveDownCommandBinding);
      RemoveCommandBinding(PreciseMoveLeftCommandBinding);
      RemoveCommandBinding(PreciseMoveRightCommandBinding);

      RemoveCommandBinding(IncreaseHeightCommandBinding);
      RemoveCommandBinding(DecreaseHeightCommandBinding);
      RemoveCommandBinding(IncreaseWidthCommandBinding);
      RemoveCommandBinding(DecreaseWidthCommandBinding);

      RemoveCommandBinding(IncreaseHeightPreciselyCommandBinding);
      RemoveCommandBinding(DecreaseHeightPreciselyCommandBinding);
      RemoveCommandBinding(IncreaseWidthPreciselyCommandBinding);
      RemoveCommandBinding(DecreaseWidthPreciselyCommandBinding);
    }
    #endregion
  }
}
