/*
 * Backs a sandbox document that holds a type tree, a drag behavior for that tree, a drop behavior
 * tied to this view model, and the list of objects placed on the sandbox surface. Objects come in
 * through AddObject: directly, as the return value of a method run from the parameters dialog, or
 * as the value read from a field. Each new object becomes the selection, and selecting an object
 * starts a task that finds its type in the tree. Deleting an object removes it from the list and
 * from the controller, and closing the document unloads the controller.
 */
namespace Melravik.PeInspector.Sandbox {
  using System;
  using System.Collections.Generic;
  using System.Collections.ObjectModel;
  using System.Reflection;
  using Melravik.Environment;
  using Melravik.Environment.Services;
  using Melravik.PeInspector.Reflection;
  using System.Windows;

  [ViewType(typeof(SandboxView))]
  internal class SandboxViewModel : DocumentViewModel {
    private IAssemblyListHost _host;
    private SandboxController _sandboxController;

    internal SandboxViewModel(IAssemblyListHost host) {
      if (host == null) throw new ArgumentNullException("host");
      this._host = host;
      this.TypeTreeViewModel = new TypeTreeViewModel(host);
      // The controller works against the host's load context, which is also where the tree's
      // members come from.
      this._sandboxController = new SandboxController(host.LoadContext);
      this.SandboxObjects = new ObservableCollection<SandboxObjectViewModel>();
      this.DragBehavior = new TypeTreeDragBehavior();
      this.SandboxDropBehavior = new SandboxDropBehavior(this);
    }

    public SandboxController Sandbox { get { return this._sandboxController; } }

    public TypeTreeViewModel TypeTreeViewModel { 
      get; 
      private set; 
    }

    public DragBehavior DragBehavior {
      get;
      private set;
    }

    public DropBehavior SandboxDropBehavior {
      get;
      private set;
    }

    public IList<SandboxObjectViewModel> SandboxObjects {
      get;
      private set;
    }

    internal void AddObject(Point location, SandboxObjectController obj) {
      var viewModel = new SandboxObjectViewModel(this, obj) { 
        Location = location
      };
      // Setting the selection afterwards makes the new object current and starts the tree lookup
      // for its type.
      SandboxObjects.Add(viewModel);
      SelectedObject = viewModel;
    }

    internal void PromptMethodArguments(
      Point point, 
      MethodBase method, 
      MethodBase[] methods, 
      SandboxObjectController instance,
      string resultNameStub
    ) {
      // A null stub leaves the result name empty instead of asking the controller for a generated
      // one.
      var suggestedName = resultNameStub == null 
        ? null 
        : Sandbox.GenerateName(resultNameStub);
      var methodParameters = new MethodParametersViewModel(method, methods, _sandboxController) {
        ResultName = suggestedName,
        DialogTitle = UiString.FromString(Messages.ExecuteMethodDialogTitle)
      };
      // The instance argument is filled in only when the parameters view model exposes an instance
      // parameter.
      if (methodParameters.InstanceParameter != null) methodParameters.InstanceParameter.SelectValue(instance);
      var dialog = new MethodParametersDialog() {
        DataContext = methodParameters
      };
      var result = dialog.ShowDialog();
      // Whether an object is added depends only on ReturnValue being set, not on the dialog
      // result; the result is placed at the same point as the prompt.
      if (methodParameters.ReturnValue != null) {
        AddObject(point, methodParameters.ReturnValue);
      }
    }

    public SandboxObjectViewModel SelectedObject {
      get {
        return _selectedObject;
      }

      set {
        // Assigning the current object again does not repeat the tree lookup or the change
        // notification.
        if (_selectedObject != value) {
          _selectedObject = value;
          OnObjectSelected(value);
          OnPropertyChanged("SelectedObject");
        }
      }
    }

    private void OnObjectSelected(SandboxObjectViewModel selected) {
      if (selected != null) {
        // The tree search runs as a scheduled task rather than inside the setter.
        EnvironmentServices.TaskScheduler.StartNewTask(() => TypeTreeViewModel.FindTargetNode(selected.Object.ObjectType));
      }
    }

    internal void DeleteObject(SandboxObjectViewModel obj) {
      if (obj == null) throw new ArgumentNullException("obj");
      // The object is removed from the visible list before the controller deletes it.
      SandboxObjects.Remove(obj);
      Sandbox.Delete(obj.Object);
    }

    internal void AddFieldValue(FieldInfo field, SandboxObjectController instance) {
      if (field == null) throw new ArgumentNullException("field");
      // A null instance passes a null object reference; the result is named from the field's name.
      var item = Sandbox.GetField(field, instance?.ObjectRef, Sandbox.GenerateName(field.Name));
      // Field values have no drop location, so they are placed at the default point.
      if (item != null) AddObject(new Point(), item);
    }

    protected override void OnClosed() {
      base.OnClosed();
      // The base close runs before the controller is unloaded.
      this.Sandbox.Unload();
    }

    private SandboxObjectViewModel _selectedObject;
  }
}
