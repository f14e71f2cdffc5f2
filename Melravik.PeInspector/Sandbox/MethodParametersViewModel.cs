/*
 * Backs a dialog where the user picks one method from a list, fills in its arguments and an
 * optional instance, and runs it inside a sandbox. Selecting a method rebuilds one argument view
 * model per parameter, and every change in an argument's parse state re-queries the execute
 * command. Execute gathers the parsed values and calls the sandbox. On success it stores the
 * returned object and asks the dialog to close; on failure it keeps the exception so its type and
 * message can be shown.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace Melravik.PeInspector.Sandbox
{
    /// <summary>
    ///     View model for a dialog that allows the user to specify the 
    ///     list of parameters to provide when invoking a CLI method.
    /// </summary>
    class MethodParametersViewModel : DialogViewModel
    {
        private SandboxController _sandbox;
        private System.Reflection.MethodBase _selectedMethod;

        private IList<MethodArgumentViewModel> _arguments;

        private string _resultName;

        private MethodArgumentViewModel _instanceParameter;
        private DelegatedCommand _executeCommand;

        private bool _succeeded;
        private SandboxObjectController _returnValue;

        private SandboxException _exception;

        internal MethodParametersViewModel(System.Reflection.MethodBase method, IList<System.Reflection.MethodBase> methods,
            SandboxController sandbox)
        {
            if (method == null) throw new ArgumentNullException("method");
            if (sandbox == null) throw new ArgumentNullException("sandbox");

            // Created before SelectedMethod is assigned, because the SelectedMethod setter calls
            // OnCanExecuteChanged on it.
            _executeCommand = new DelegatedCommand(Execute, CanExecute);

            _sandbox = sandbox;
            SelectedMethod = method;
            Methods = methods;
        }

        public System.Reflection.MethodBase SelectedMethod
        {
            get { return _selectedMethod; }
            set
            {
                if (_selectedMethod != value)
                {
                    _selectedMethod = value;
                    OnPropertyChanged("SelectedMethod");

                    // Rebuilding the argument list changes what CanExecute checks, so the command
                    // is notified afterwards.
                    PopulateArguments();
                    _executeCommand.OnCanExecuteChanged();
                }
            }
        }

        private void PopulateArguments()
        {
            var method = _selectedMethod;
            if (method == null)
            {
                InstanceParameter = null;
                Arguments = null;
            }
            else
            {
                var parameters = method.GetParameters();
                // Each argument view model is subscribed to IsParsedChanged as it is made, so the
                // execute command's state follows parse results.
                var args = Array.ConvertAll(parameters, CreateArgumentViewModel);
                Arguments = args;

                // Only instance methods get an instance slot; static methods and constructors get
                // none, since a constructor is invoked without one. The slot has a null name and
                // the declaring type as its type.
                if (!method.IsStatic && method.MemberType == System.Reflection.MemberTypes.Method)
                {
                    InstanceParameter = new MethodArgumentViewModel(null, method.DeclaringType, _sandbox);
                }
                else
                {
                    InstanceParameter = null;
                }
            }
        }

        private MethodArgumentViewModel CreateArgumentViewModel(System.Reflection.ParameterInfo parameter)
        {
            var vm = new MethodArgumentViewModel(parameter.Name, parameter.ParameterType, _sandbox);
            vm.IsParsedChanged += Arg_IsParsedChanged;
            return vm;
        }

        private void Arg_IsParsedChanged(object sender, EventArgs e)
        {
            _executeCommand.OnCanExecuteChanged();
        }

        public IList<System.Reflection.MethodBase> Methods { get; private set; }
        public IList<MethodArgumentViewModel> Arguments
        {
            get { return _arguments; }
            private set
            {
                if (!object.Equals(_arguments, value))
                {
                    _arguments = value;
                    OnPropertyChanged("Arguments");
                }
            }
        }
        public string ResultName
        {
            get { return _resultName; }
            set
            {
                if (_resultName != value)
                {
                    _resultName = value;
                    OnPropertyChanged("ResultName");
                }
            }
        }

        public MethodArgumentViewModel InstanceParameter
        {
            get { return _instanceParameter; }
            set
            {
                // always a reference comparison, so this is fine
                if (!object.Equals(_instanceParameter, value))
                {
                    _instanceParameter = value;
                    OnPropertyChanged("InstanceParameter");
                    OnPropertyChanged("HasInstanceParameter");
                }
            }
        }

        public bool HasInstanceParameter
        {
            get { return InstanceParameter != null; }
        }

        public ICommand ExecuteCommand { get { return _executeCommand; } }

        public void Execute()
        {
            // An argument that never parsed contributes a null reference; CanExecute allows that
            // only for reference-type parameters.
            var argRefs = new SandboxObjectRef[Arguments.Count];
            for (int i = 0; i < argRefs.Length; i++)
            {
                argRefs[i] = Arguments[i].ParsedValue;
            }

            try
            {
                var retRef = _sandbox.Invoke(
                    SelectedMethod,
                    InstanceParameter?.ParsedValue,
                    argRefs,
                    ResultName);

                ReturnValue = retRef;
                Succeeded = true;
                // ShouldClose is set only after a successful call, so a failed call leaves the
                // dialog open to show ExceptionText.
                ShouldClose = true;
            }
            catch (SandboxException ex)
            {
                this.Exception = ex;
            }
            catch (Exception ex)
            {
                // Errors that did not arrive as SandboxException are wrapped, so Exception always
                // holds a SandboxException.
                this.Exception = new SandboxException(ex);
            }
        }

        public bool CanExecute()
        {
            if (SelectedMethod == null) return false;
            // Blocks execution while any argument is still parsing, and when a value-type
            // parameter has no parsed value, since null cannot be passed for it. An unparsed
            // reference-type argument is allowed and passed as null.
            foreach (var item in Arguments)
            {
                if (item.IsParsing) return false;
                if (!item.IsParsed && item.ParameterType.IsValueType) return false;
            }

            return true;
        }

        public bool Succeeded
        {
            get { return this._succeeded; }
            // Succeeded and ReturnValue are set only by Execute after a successful invoke, and
            // they raise no change notification.
            private set { this._succeeded = value; }
        }

        public SandboxObjectController ReturnValue
        {
            get { return this._returnValue; }
            private set { this._returnValue = value; }
        }


        public SandboxException Exception
        {
            get { return this._exception; }
            private set
            {
                if (!object.Equals(_exception, value))
                {
                    _exception = value;
                    OnPropertyChanged("Exception");
                    // ExceptionText is derived from Exception, so its change is announced as well.
                    OnPropertyChanged("ExceptionText");
                }
            }
        }

        public string ExceptionText
        {
            get
            {
                if (Exception == null) return null;
                // Resolves the exception's recorded type through the sandbox's load context to
                // show its full name, giving text of the form "FullTypeName: message".
                var text = string.Format("{0}: {1}",
                    Exception.ExceptionRef.objectType.Resolve(_sandbox.LoadContext).FullName,
                    Exception.Message);
                return text;
            }
        }
    }
}
