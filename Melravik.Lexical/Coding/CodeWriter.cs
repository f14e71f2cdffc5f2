using System;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Melravik.Lexical.Expressions;

namespace Melravik.Lexical.Coding
{
    /// <summary>
    /// The base of the code writers. Text goes to the TextWriter as it is given; a derived writer
    /// calls WriteIndent at the start of each line. An element or expression is written by the
    /// writer's method that takes exactly its type, or else the nearest base type.
    /// </summary>
    public abstract class CodeWriter
    {
        private const string IndentText = "    ";

        private readonly TextWriter _writer;
        private int _indentLevel;

        /// <summary>
        /// Initializes a new instance of the CodeWriter type.
        /// </summary>
        /// <param name="writer">The TextWriter the code is written to.</param>
        protected CodeWriter(TextWriter writer)
        {
            ArgumentValidation.CheckNullArgument("writer", writer);
            _writer = writer;
        }

        /// <summary>
        /// Writes a code element, such as a statement or a type declaration.
        /// </summary>
        /// <exception cref="NotSupportedException">The writer has no method for the element's type.</exception>
        public void WriteElement(Element element)
        {
            ArgumentValidation.CheckNullArgument("element", element);
            Dispatch(element, typeof(Element));
        }

        /// <summary>
        /// Writes an expression.
        /// </summary>
        /// <exception cref="NotSupportedException">The writer has no method for the expression's type.</exception>
        public void WriteExpression(Expression expression)
        {
            ArgumentValidation.CheckNullArgument("expression", expression);
            Dispatch(expression, typeof(Expression));
        }

        protected void Write(string text)
        {
            _writer.Write(text);
        }

        protected void Write(string format, params object[] args)
        {
            _writer.Write(format, args);
        }

        protected void WriteLine()
        {
            _writer.WriteLine();
        }

        protected void WriteLine(string text)
        {
            _writer.WriteLine(text);
        }

        /// <summary>
        /// Indents the lines that follow by one more level.
        /// </summary>
        protected void Indent()
        {
            _indentLevel++;
        }

        /// <summary>
        /// Indents the lines that follow by one level less.
        /// </summary>
        protected void Exdent()
        {
            _indentLevel--;
        }

        /// <summary>
        /// Writes the indentation of the current level.
        /// </summary>
        protected void WriteIndent()
        {
            for (int i = 0; i < _indentLevel; i++)
            {
                _writer.Write(IndentText);
            }
        }

        /// <summary>
        /// Calls the instance method of the writer, public or not and declared on any of its
        /// classes, whose single parameter is the item's type, trying the item's base types up to
        /// the root type in turn.
        /// </summary>
        private void Dispatch(object item, Type rootType)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

            for (Type itemType = item.GetType(); itemType != rootType; itemType = itemType.BaseType)
            {
                for (Type writerType = GetType(); writerType != null; writerType = writerType.BaseType)
                {
                    foreach (MethodInfo method in writerType.GetMethods(flags))
                    {
                        ParameterInfo[] parameters = method.GetParameters();

                        if (parameters.Length == 1 && parameters[0].ParameterType == itemType)
                        {
                            try
                            {
                                method.Invoke(this, new[] { item });
                            }
                            catch (TargetInvocationException ex)
                            {
                                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                            }

                            return;
                        }
                    }
                }
            }

            throw new NotSupportedException(string.Format("The writer cannot write a {0}.", item.GetType()));
        }
    }
}
