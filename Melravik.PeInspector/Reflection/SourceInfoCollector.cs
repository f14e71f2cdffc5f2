/*
 * Builds symbol sequence points that tie each statement's starting IL offset to the line and
 * column span of its generated text. The constructor subscribes to the document builder's events.
 * MethodBodyStart defines a symbol method sized by the body's IL byte count. StatementStart
 * remembers the offset and the writer position, and StatementHeaderEnd or StatementEnd reads the
 * writer position again and writes the point. Positions are read from TextWriter at the moment
 * each event fires, so the writer and builder must advance together. MethodBodyStart must come
 * before a method's statement events, and MethodBodyEnd clears that per-method state.
 */
using System;

using System.Reflection;

using System.Reflection.Emit;

using Melravik.PeInspector.Reflection.Disassembly;
using Melravik.Collections;
using Melravik.Mirror.CliMetadata.DebugInfo;

namespace Melravik.PeInspector.Reflection
{
    class SourceInfoCollector
    {
        public TextCodeWriter TextWriter
        {
            get;
            private set;
        }

        public CodeDocumentBuilder DocBuilder
        {
            get;
            private set;
        }

        public SourceInfoCollector(TextCodeWriter textWriter, CodeDocumentBuilder docBuilder, SymDocumentBuilder symbolDocumentBuilder)
        {
            if (textWriter == null)
            {
                throw new ArgumentNullException("textWriter");
            }
            else if (docBuilder == null)
            {
                throw new ArgumentNullException("docBuilder");
            }
            else if (symbolDocumentBuilder == null)
            {
                throw new ArgumentNullException("symbolDocumentBuilder");
            }

            this.TextWriter = textWriter;
            this.DocBuilder = docBuilder;
            this._symbolDocumentBuilder = symbolDocumentBuilder;

            docBuilder.MethodBodyStart += DocBuilder_MethodBodyStart;
            docBuilder.MethodBodyEnd += DocBuilder_MethodBodyEnd;
            docBuilder.StatementStart += DocBuilder_StatementStart;
            docBuilder.StatementHeaderEnd += DocBuilder_StatementHeaderEnd;
            docBuilder.StatementEnd += DocBuilder_StatementEnd;
        }

        private SymDocumentBuilder _symbolDocumentBuilder;
        private SymMethodBuilder _symbolMethodBuilder;

        private MethodBase _method;
        private MethodDecompilation _disassembly;

        /// <summary>
        /// Non-null only while a statement's sequence point is pending; cleared once written, so
        /// the point is defined just once.
        /// </summary>
        Melravik.Lexical.Coding.Statement _statement;
        MsilFrameInfo _frameInfo;

        MethodBuilder _methodBuilder;
        ILGenerator _ilgen;

        /// <summary>
        /// Start and end positions; lines are stored 1-based, and columns are stored as the writer
        /// reports them.
        /// </summary>
        int _statementStartCilOffset;
        int _startLine;
        int _startColumn;
        int _endLine;
        int _endColumn;
        
        void DocBuilder_MethodBodyStart(object sender, MethodBodyEventArgs e)
        {
            _method = e.Method;
            _disassembly = e.Disassembly;

            MethodBody body = e.MethodBody;

            _symbolMethodBuilder = _symbolDocumentBuilder.DefineMethod(
                e.Method.MetadataToken,
                body.GetILAsByteArray().Length);
        }

         void DocBuilder_StatementStart(object sender, StatementEventArgs e)
        {
            Melravik.Lexical.Coding.Statement statement = e.Statement;
            MsilFrameInfo frameInfo;
            // Statements without frame info, or with an empty IL range such as start 8 and end 8,
            // get no sequence point.
            if (_disassembly.FrameInfo.TryGetValue(statement, out frameInfo) && frameInfo.EndOffset > frameInfo.StartOffset)
            {
                _statement = e.Statement;
                _frameInfo = frameInfo;

                _statementStartCilOffset = frameInfo.StartOffset;
                _startLine = TextWriter.CurrentLineIndex + 1;
                _startColumn = TextWriter.CurrentCharacterIndex;
            }
        }

        void DocBuilder_StatementHeaderEnd(object sender, StatementEventArgs e)
        {
            if (_statement != null)
            {
                _endLine = TextWriter.CurrentLineIndex + 1;
                _endColumn = TextWriter.CurrentCharacterIndex;
                // The span runs from the statement's start to the header end when one is raised,
                // otherwise to the statement end.
                _symbolMethodBuilder.DefineSequencePoint(
                    _statementStartCilOffset,
                    _startLine,
                    _startColumn,
                    _endLine,
                    _endColumn);
                _statement = null;
                _frameInfo = null;
            }
        }

        void DocBuilder_StatementEnd(object sender, StatementEventArgs e)
        {
            // If the header end already wrote the point, _statement is null and this call does
            // nothing.
            DocBuilder_StatementHeaderEnd(sender, e);
        }

        void DocBuilder_MethodBodyEnd(object sender, MethodBodyEventArgs e)
        {
            _method = null;
            _disassembly = null;
            _symbolMethodBuilder = null;
        }
    }
}
