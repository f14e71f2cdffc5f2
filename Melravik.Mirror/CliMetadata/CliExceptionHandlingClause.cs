/*
 * Exposes one exception handling clause of a method body, read from a module's metadata, as the
 * standard ExceptionHandlingClause. Offsets, lengths and flags are stored exactly as given and
 * returned as is. Only the catch type needs the module, which resolves its token on demand.
 */
using System;
using System.Reflection;

namespace Melravik.Mirror.CliMetadata
{
    public class CliExceptionHandlingClause : ExceptionHandlingClause
    {
        private CliModule _module;

        private ExceptionHandlingClauseOptions _flags;
        private int _tryOffset;
        private int _tryLength;
        private int _filterOffset;
        private int _handlerOffset;
        private int _handlerLength;
        private int _typeToken;

        /// <summary>
        /// The argument order differs from the properties: filterOffset and typeToken come before
        /// handlerOffset and handlerLength.
        /// </summary>
        internal CliExceptionHandlingClause(CliModule module, ExceptionHandlingClauseOptions options, int tryOffset, int tryLength, int filterOffset, int typeToken, int handlerOffset, int handlerLength)
        {
            if (module == null) throw new ArgumentNullException("module");

            _module = module;
            _flags = options;
            _module = module;
            _tryOffset = tryOffset;
            _tryLength = tryLength;
            _filterOffset = filterOffset;
            _typeToken = typeToken;
            _handlerOffset = handlerOffset;
            _handlerLength = handlerLength;
        }

        public override ExceptionHandlingClauseOptions Flags
        {
            get { return _flags; }
        }

        public override int TryOffset
        {
            get { return _tryOffset; }
        }

        public override int TryLength
        {
            get { return _tryLength; }
        }

        public override int FilterOffset
        {
            get { return _filterOffset; }
        }

        public override int HandlerOffset
        {
            get { return _handlerOffset; }
        }

        public override int HandlerLength
        {
            get { return _handlerLength; }
        }

        public override Type CatchType
        {
            // A token of 0 means no catch type and gives null; otherwise the module resolves the
            // token again on every read, and nothing is cached.
            get { return _typeToken == 0 ? null : _module.ResolveType(_typeToken); }
        }
    }
}
