/*
 * Describes a document editor by its view-model type and view type.
 */
namespace Melravik.Environment
{
    using System;

    public interface IDocumentEditorMetadata
    {
        Type ViewModelType { get; }
        Type ViewType { get; }
    }
}
