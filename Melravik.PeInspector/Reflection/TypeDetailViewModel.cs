/*
 * Builds the detail view for a reflected Type. It adds summary rows for its namespace and base
 * type, then tabs for members, source, MSIL, XAML when the type has BAML, and dependency graphs.
 * The base constructor runs first, and everything here is built eagerly in the constructor. Each
 * graph pairs the type with a title and a graphHelper lookup method, and which graphs appear
 * depends on whether the type is an interface, an attribute or an exception.
 */
using Melravik.Environment.Documents;
using System;

namespace Melravik.PeInspector.Reflection
{
    /// <summary>
    /// Detail view model for a Type, adding type-specific summary rows, tabs and graphs on top of
    /// what MemberDetailViewModel provides.
    /// </summary>
    internal class TypeDetailViewModel : MemberDetailViewModel
    {
        /// <summary>
        /// Tabs appear in the order of the Tabs.Add calls below: Members, Source, MSIL, then XAML
        /// when present, and Graphs last.
        /// </summary>
        internal TypeDetailViewModel(
            NavigationContext navigationContext,
            Type type,
            IMetadataHost metadataHost
        ) : base(
            navigationContext, type, metadataHost
        )
        {
            // Types in the global namespace have a null Namespace, so they get no namespace row at
            // all.
            if (type.Namespace != null)
            {
                // The namespace is looked up in the index of the type's own assembly, so a link is
                // offered only when that index knows the namespace.
                var nsScope = assemblyListHost.GetAssemblyIndex(
                    type.Assembly
                ).GetNamespaceScope(type.Namespace);
                // A found scope becomes a clickable row whose navigation target is the scope
                // object; a null scope falls back to plain text.
                if (nsScope != null)
                {
                    Summary.Details.Add(new SummaryDetailLinkItem(
                        UiString.FromString(Messages.NamespaceLabel),
                        UiString.FromString(type.Namespace),
                        navigationContext.NavigateToCommand,
                        nsScope
                    )
                    {
                        IconKey = MetadataIconKeys.Namespace
                    }
                    );
                }
                else
                {
                    // Plain row keeps the namespace visible without offering navigation.
                    Summary.Details.Add(new SummaryDetailItem(
                        UiString.FromString(Messages.NamespaceLabel),
                        UiString.FromString(type.Namespace)
                    ));
                }
            }
            // BaseType is null for System.Object and for interfaces, so those types show no base
            // type row.
            if (type.BaseType != null)
            {
                // The view info supplies both the displayed heading and the icon for the link row.
                var baseTypeViewInfo = MemberViewInfo.GetTypeViewInfo(
                    type.BaseType
                );
                // Unlike the namespace row, the navigation target here is the base Type itself.
                Summary.Details.Add(new SummaryDetailLinkItem(
                    UiString.FromString(Messages.BaseTypeLabel),
                    UiString.FromString(baseTypeViewInfo.LongHeading),
                    navigationContext.NavigateToCommand,
                    type.BaseType
                )
                {
                    IconKey = baseTypeViewInfo.IconKey
                }
                );
            }
            // The Members tab is created with a null icon.
            Tabs.Add(new TabPageViewModel(
                UiString.FromString(Messages.MembersTitle),
                new TypeMembersViewModel(
                    type,
                    metadataHost,
                    navigationContext.NavigateToCommand
                ),
                null
            )
            );
            Tabs.Add(new TabPageViewModel(
                UiString.FromString(Messages.SourceTitle),
                sourceDocumentViewModel,
                metadataIconProvider.GetImage(ImageKeys.CSharpCode)
            )
            );
            Tabs.Add(new TabPageViewModel(
                UiString.FromString(Messages.MsilTitle),
                msilDocumentViewModel,
                metadataIconProvider.GetImage(ImageKeys.MsilCode)
            )
            );
            // A null stream means the type has no BAML, and then no XAML tab is added.
            var bamlStream = metadataHost.GetTypeBamlStream(type);
            if (bamlStream != null)
            {
                // Name, assembly and navigation context are passed along with the stream so the
                // XAML view can resolve and follow references.
                var bamlDocumentViewModel = metadataHost.CreateBamlViewModel(
                    bamlStream,
                    type.Name,
                    type.Assembly,
                    navigationContext
                );
                Tabs.Add(new TabPageViewModel(
                    UiString.FromString(Messages.XamlTitle),
                    bamlDocumentViewModel,
                    metadataIconProvider.GetImage(ImageKeys.Xaml)
                )
                );
            }
            // Graphs share the navigation command, so entries in any graph can navigate. Counting
            // the branches below, an interface gets 7 graphs, an ordinary class 8, an attribute 9
            // and an exception 10.
            var graphsViewModel = new DependencyGraphsViewModel(
                navigationContext.NavigateToCommand
            );
            // Interfaces get only the implemented-by graph before the common ones, skipping
            // extended-by and instantiated-by.
            if (type.IsInterface)
            {
                graphsViewModel.AddGraph(new DependencyGraphViewModel(
                    metadataHost,
                    new MemberDependencyGraph(
                        type,
                        UiString.FromString(Messages.ImplementedByTitle),
                        graphHelper.GetImplementingDependencies
                    )
                ));
            }
            else
            {
                // Because of the else-if, a type for which IsAttribute is true never gets the
                // thrown-by or caught-by graphs.
                if (type.IsAttribute())
                {
                    graphsViewModel.AddGraph(new DependencyGraphViewModel(
                        metadataHost,
                        new MemberDependencyGraph(
                            type,
                            UiString.FromString(Messages.AttributeAppliedToTitle),
                            graphHelper.GetAttributeDependencies
                        )
                    ));
                }
                else if (type.IsException())
                {
                    // Exceptions get two graphs, one for where they are thrown and one for where
                    // they are caught.
                    graphsViewModel.AddGraph(new DependencyGraphViewModel(
                        metadataHost,
                        new MemberDependencyGraph(
                            type,
                            UiString.FromString(Messages.ThrownByTitle),
                            graphHelper.GetThrownDependencies
                        )
                    ));
                    graphsViewModel.AddGraph(new DependencyGraphViewModel(
                        metadataHost,
                        new MemberDependencyGraph(
                            type,
                            UiString.FromString(Messages.CaughtByTitle),
                            graphHelper.GetCaughtDependencies
                        )
                    ));
                }
                // Every non-interface type, whether attribute, exception or neither, gets the
                // extended-by and instantiated-by graphs.
                graphsViewModel.AddGraph(new DependencyGraphViewModel(
                    metadataHost,
                    new MemberDependencyGraph(
                        type,
                        UiString.FromString(Messages.ExtendedByTitle),
                        graphHelper.GetDerivedDependencies
                    )
                ));
                graphsViewModel.AddGraph(new DependencyGraphViewModel(
                    metadataHost,
                    new MemberDependencyGraph(
                        type,
                        UiString.FromString(Messages.InstantiatedByTitle),
                        graphHelper.GetInstantiationDependencies
                    )
                ));
            }
            // From here on, the six graphs are added for every type, interface or not.
            graphsViewModel.AddGraph(new DependencyGraphViewModel(
                metadataHost,
                new MemberDependencyGraph(
                    type,
                    UiString.FromString(Messages.AttributedWithTitle),
                    graphHelper.GetAttributedWithDependencies
                )
            ));
            graphsViewModel.AddGraph(new DependencyGraphViewModel(
                metadataHost,
                new MemberDependencyGraph(
                    type,
                    UiString.FromString(Messages.ImplementsTitle),
                    graphHelper.GetImplementedDependencies
                )
            ));
            graphsViewModel.AddGraph(new DependencyGraphViewModel(
                metadataHost,
                new MemberDependencyGraph(
                    type,
                    UiString.FromString(Messages.ExtensionMethodsTitle),
                    graphHelper.GetExtensionDependencies
                )
            ));
            graphsViewModel.AddGraph(new DependencyGraphViewModel(
                metadataHost,
                new MemberDependencyGraph(
                    type,
                    UiString.FromString(Messages.AcceptedByTitle),
                    graphHelper.GetAcceptedByDependencies
                )
            ));
            graphsViewModel.AddGraph(new DependencyGraphViewModel(
                metadataHost,
                new MemberDependencyGraph(
                    type,
                    UiString.FromString(Messages.ReturnedByTitle),
                    graphHelper.GetReturnedByDependencies
                )
            ));
            graphsViewModel.AddGraph(new DependencyGraphViewModel(
                metadataHost,
                new MemberDependencyGraph(
                    type,
                    UiString.FromString(Messages.ReferencedByTitle),
                    graphHelper.GetReferenceDependencies
                )
            ));
            // Added last, after all graphs are in place, so it is the final tab.
            Tabs.Add(new TabPageViewModel(
                UiString.FromString(Messages.GraphsTitle),
                graphsViewModel,
                null
            )
            );
        }
    }
}
