/*
 * Wraps a reflected method for a code metrics view and exposes two lists, each built the first
 * time its property is read and then kept. Reading CodeMetricViewModels analyses the method and
 * turns each metric key/value pair into a CodeMetricViewModel. Reading MsilDependencyViewModels
 * maps each type, method or string dependency found in the method's MSIL to an
 * MsilDependencyViewModel. Neither list is built unless its property is read.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using Melravik.Environment;
using Melravik.PeInspector.Reflection.Disassembly;

namespace Melravik.PeInspector.Reflection {
    
    [ViewType(typeof(CodeMetricsView))]
    class CodeMetricsViewModel : NotifierObject {

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        MethodBase md;
        private Lazy<IEnumerable<CodeMetricViewModel>> _codeMetricViewModels;
        private Lazy<IEnumerable<MsilDependencyViewModel>> _msilDependencyViewModels;

        public CodeMetricsViewModel(MethodBase method) {

            // Rejecting null here means both factories can use Method without checking it.
            if (method == null)
                throw new ArgumentNullException("method");

            this.Method = method;
            // Each factory runs at most once, and its result is kept for later reads, null
            // included.
            this._codeMetricViewModels = 
                new Lazy<IEnumerable<CodeMetricViewModel>>(this.CreateCodeMetricViewModels);
            this._msilDependencyViewModels =
                new Lazy<IEnumerable<MsilDependencyViewModel>>(this.CreateMsilDependencyViewModels);
        }

        #region Properties

        public MethodBase Method {
            get { return this.md; }
            private set { this.md = value; }
        }

        public IEnumerable<CodeMetricViewModel> CodeMetricViewModels {
            get { return this._codeMetricViewModels.Value; }
        }

        /// <summary>
        /// The method's dependencies for the view, made on first use like the metrics (nothing
        /// exposed CreateMsilDependencyViewModels before).
        /// </summary>
        public IEnumerable<MsilDependencyViewModel> MsilDependencyViewModels {
            get { return this._msilDependencyViewModels.Value; }
        }

        #endregion

        #region Implementation

        protected IEnumerable<MsilDependencyViewModel> CreateMsilDependencyViewModels() {

            var list = new List<MsilDependencyViewModel>();

            // A null result is treated as having no dependencies, so the property then yields an
            // empty list rather than null.
            var deps = MsilDecompiler.GetDependenciesOf(this.Method);

            if (deps != null) {
                foreach (var dep in deps) {

                    // Each dependency is tested against the three kinds in this order; one that
                    // matches none leaves vm null and is left out of the list.
                    var td = dep as MsilTypeDependency;
                    var md = dep as MsilMethodDependency;
                    var sd = dep as MsilStringDependency;

                    MsilDependencyViewModel vm = null;

                    if (td != null) {
                        vm = new MsilDependencyViewModel(
                            dep.Offset,
                            td.GetTypeDependency(),
                            td.Usage.ToString());
                    }
                    else if (md != null) {
                        vm = new MsilDependencyViewModel(
                            dep.Offset,
                            md.GetMethodDependency(),
                            md.Usage.ToString());
                    }
                    else if (sd != null) {
                        // String literals are shown escaped and wrapped in double quotes, with no
                        // usage text.
                        vm = new MsilDependencyViewModel(
                            dep.Offset,
                            string.Format("\"{0}\"", CSharpDocumentBuilder.EscapeString(sd.GetString())),
                            null);
                    }

                    if (vm != null) {
                        list.Add(vm);
                    }

                }
            }

            return list;
        }

        private IEnumerable<CodeMetricViewModel> CreateCodeMetricViewModels() {

            MethodDecompilation decomp = null;
            // Any exception thrown while analysing the method is discarded, leaving decomp null.
            try { decomp = MsilDecompiler.Decompile(this.Method); }
            catch { }

            // Unlike the dependency list, this property yields null rather than an empty list when
            // analysis fails, so callers must allow for null.
            if (decomp == null) return null; 
            
            var viewModels = new List<CodeMetricViewModel>(decomp.Metrics.Count);
            
            foreach (var item in decomp.Metrics) {                
                // One view model per metric, passed the key and value unchanged, in the order the
                // Metrics collection enumerates them.
                var viewModel = new CodeMetricViewModel(item.Key, item.Value);
                viewModels.Add(viewModel);
            }

            return viewModels;
        }

        #endregion
    }
}
