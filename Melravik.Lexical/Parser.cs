/*
 * Turns text into a stream of reduced tokens, using a grammar and a token-pattern file embedded as
 * resources next to the concrete parser type. The grammar loads once, on the first parse. A shared
 * GrammarParser parses the grammar text, a GrammarContext compiles it into conversion and
 * reduction rules, and the reduction rules are stored as a tree of ParserNode children keyed by
 * tag, with extra tag-plus-"?" branches for optional elements. Parsing walks that tree:
 * FindPossiblePaths moves every candidate path forward by the next token, either directly or
 * through a conversion, and when no path can move, the first completed rule found is executed to
 * reduce the tokens. The tokenizer must exist before the grammar is built, because its pattern
 * tags are registered with the grammar context. When the assembly carries debug information, rule
 * actions are routed through a generated type that maps them back to lines of the grammar file.
 */
using System;
using System.Diagnostics.SymbolStore;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using Melravik.Lexical.Grammar;
using Melravik.Lexical.Actions;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;

namespace Melravik.Lexical
{
    /// <summary>
    /// Represents a KEG parser.
    /// </summary>
    public abstract class Parser
    {
        /// <summary>
        /// Shared by every parser instance and created on first use by the GrammarParser property;
        /// it parses grammar text, not the input of this parser.
        /// </summary>
        private static GrammarParser _grammarParser;

        /// <summary>
        /// Tag carried by the tokens that IsErrorToken reports as errors.
        /// </summary>
        public const string DefaultErrorTag = "$error";
        /// <summary>
        /// Tag of the token that marks the end of input; Parse uses it to decide when a single
        /// remaining token is the final result, and to keep the marker itself out of the output.
        /// </summary>
        public const string EndOfStreamTag = "$end";
        /// <summary>
        /// IsSkipToken treats this tag as ignorable, along with the literal tag "whitespace".
        /// </summary>
        public const string SkipTag = "$skip";

        /// <summary>
        /// Prefixes the concrete type's namespace, not its full name, so for a parser in namespace
        /// A.B the name "x.grammar" becomes "A.B.x.grammar".
        /// </summary>
        protected string GetResourceName(string relativeResourceName)
        {
            if (relativeResourceName == null) throw new ArgumentNullException("relativeResourceName");
            var type = GetType();
            var name =
                string.Format(
                    "{0}.{1}",
                    type.Namespace,
                    relativeResourceName);
            return name;
        }

        protected StreamReader GetResourceStreamReader(string relativeResourceName)
        {
            if (relativeResourceName == null) throw new ArgumentNullException("relativeResourceName");
            var type = GetType();
            var name = GetResourceName(relativeResourceName);
            // Looked up in the assembly that defines the concrete parser type, which may be a
            // different assembly from this one.
            var stream = type.Assembly.GetManifestResourceStream(name);
            if (stream == null) throw new ArgumentException(
                string.Format(
                    "No resource with the name '{0}' was found.  Ensure that the resource is in the correct namespace, and that the build action is set to EmbeddedResource.",
                    relativeResourceName),
                "relativeResourceName");
            var reader = new StreamReader(stream);
            return reader;
        }

        static Parser()
        {
        }

        private static GrammarParser GrammarParser
        {
            get
            {
                if (_grammarParser == null)
                {
                    _grammarParser = new GrammarParser();
                }
                return _grammarParser;
            }
        }

        /// <summary>
        /// Returns a value indicating whether the given token is an error token.
        /// </summary>
        public static bool IsErrorToken(Token token)
        {
            return token != null && token.Tag == DefaultErrorTag;
        }

        /// <summary>
        /// Returns a value indicating whether the given token is a skip toke.
        /// </summary>
        public static bool IsSkipToken(Token token)
        {
            // Tokens tagged "whitespace" are skipped as well as those tagged SkipTag, so a token
            // pattern with that name never reaches the rule tree.
            return token != null && (token.Tag == SkipTag || token.Tag == "whitespace");
        }

        /// <summary>
        /// Returns a value indicating whether the given token is a parameter token.
        /// </summary>
        public static bool IsParameterToken(Token token)
        {
            // Every non-null token that is not skipped counts, error tokens included.
            return token != null && !IsSkipToken(token);
        }

        /// <summary>
        /// Initializes parser data structures.
        /// </summary>
        public Parser()
        {
            Rules = new RuleCollection();
            Conversions = new List<ConversionRule>();
            // The root has tag "$" and no parent; the node walk for every reduction rule in
            // AddReductionRule starts here.
            RootNode = new ParserNode(null, "$");
            RecursiveRules = new Dictionary<string, ReductionRule>();
        }
        
        /// <summary>
        /// Gets or sets the error tag to use when an unrecognized sequence
        /// is replaced.
        /// </summary>
        public string ErrorTag { get; set; }

        private Tokenizer _tokenizer;
        /// <summary>
        /// Created lazily through the virtual CreateTokenizer; if a subclass returns null, every
        /// access throws instead of caching null.
        /// </summary>
        public Tokenizer Tokenizer
        {
            get
            {
                EnsureTokenizer();
                return _tokenizer;
            }
        }

        private void EnsureTokenizer()
        {
            if (_tokenizer == null)
            {
                _tokenizer = CreateTokenizer();
                if (_tokenizer == null)
                {
                    throw new InvalidOperationException("No tokenizer available");
                }
            }
        }

        protected virtual Tokenizer CreateTokenizer()
        {
            var type = GetType();
            // The pattern file is found by the type's full name: parser type A.B.MyParser reads
            // the resource "A.B.MyParser.tokens".
            var patternsResourceName = type.FullName + ".tokens";
            var patternsStream = type.Assembly.GetManifestResourceStream(patternsResourceName);
            if (patternsStream == null) throw new MissingTokenFormatException();
            var textReader = new StreamReader(patternsStream);
            var tokenizer = new Tokenizer();
            tokenizer.InitializeFromText(textReader);
            return tokenizer;
        }

        /// <summary>
        /// Gets the ruleset used by the parser.
        /// </summary>
        protected RuleCollection Rules { get; private set; }

        /// <summary>
        /// Gets the list of conversions used by the parser.
        /// </summary>
        protected List<ConversionRule> Conversions { get; private set; }

        /// <summary>
        /// Adds a conversion to the parser.
        /// </summary>
        /// <param name="conversion">The conversion to add.</param>
        protected void AddConversion(ConversionRule conversion)
        {
            ArgumentValidation.CheckNullArgument("conversion", conversion);
            // Conversions never enter the node tree. They go into a separate list that
            // FindPossiblePaths scans for every token, and Rules records them alongside
            // reductions.
            Rules.Add(conversion);
            Conversions.Add(conversion);
        }

        /// <summary>
        /// Gets the tag nodes used for matching tokens.
        /// </summary>
        protected internal ParserNode RootNode { get; private set; }

        /// <summary>
        /// Gets a table of tag names mapped to the corresponding rule names for
        /// instances of recursive rules.
        /// </summary>
        protected Dictionary<string, ReductionRule> RecursiveRules { get; private set; }

        /// <summary>
        /// Returns a value indicating whether the given tag name is recursive.
        /// </summary>
        /// <param name="tag">The tag name to check.</param>
        public bool IsTagRecursive(string tag)
        {
            ArgumentValidation.CheckNullArgument("tag", tag);
            // Only the result tags of reduction rules flagged IsRecursive are present.
            return RecursiveRules.ContainsKey(tag);
        }

        /// <summary>
        /// Adds a rule to the parser.
        /// </summary>
        /// <param name="rule">The rule to add.</param>
        protected void AddRule(Rule rule)
        {
            ArgumentValidation.CheckNullArgument("rule", rule);
            var reductionRule = rule as ReductionRule;
            var conversionRule = rule as ConversionRule;
            if (reductionRule != null)
            {
                AddReductionRule(reductionRule);
            }
            else if (conversionRule != null)
            {
                AddConversion(conversionRule);
            }
            else
            {
                // Any Rule subclass other than these two is rejected.
                throw new ArgumentException("Invalid rule type", "rule");
            }
        }

        private string MakeOptionalTag(string tag)
        {
            // The "?" suffix marks a branch that stands for an omitted optional element.
            // IsTagOptional recognises such a branch by the suffix alone, so a grammar tag that
            // ends in "?" is read the same way.
            return tag + "?";
        }

        private bool IsTagOptional(string tag)
        {
            return tag != null && tag.EndsWith("?");
        }

        /// <summary>
        /// Adds a reduction rule to the parse tree.
        /// </summary>
        /// <param name="reduction">The reduction to add.</param>
        protected void AddReductionRule(ReductionRule reduction)
        {
            ArgumentValidation.CheckNullArgument("reduction", reduction);

            // The set of nodes reached so far; it grows as optional elements branch the walk.
            var previousNodes = new List<ParserNode> { RootNode };

            // Each element moves every current node one level down. An optional element adds two
            // children per node, the plain tag and the tag with "?", so for elements A, B?, C the
            // walk ends at both $→A→B→C and $→A→B?→C.
            foreach (var ruleElement in reduction.Elements)
            {
                var newNodes = new List<ParserNode>();
                foreach (var node in previousNodes)
                {
                    // Existing children are reused, so rules that share a prefix share nodes; the
                    // indexer gives null for a missing child.
                    var newNode = node[ruleElement.MatchTag];
                    if (newNode == null)
                    {
                        newNode = new ParserNode(node, ruleElement.MatchTag);
                    }
                    newNodes.Add(newNode);

                    if (ruleElement.IsOptional)
                    {
                        var optionalTag = MakeOptionalTag(ruleElement.MatchTag);
                        var optionalNode = node[optionalTag];
                        if (optionalNode == null)
                        {
                            optionalNode = new ParserNode(node, optionalTag);
                        }
                        newNodes.Add(optionalNode);
                    }
                }
                previousNodes = newNodes;
            }

            foreach (var node in previousNodes)
            {
                // Every end node gets the rule, so a later rule with the same element sequence
                // replaces it on those nodes.
                node.Rule = reduction;
            }

            if (reduction.IsRecursive)
            {
                // A later recursive rule with the same result tag overwrites this entry.
                RecursiveRules[reduction.ResultTag] = reduction;
            }

            Rules.Add(reduction);
        }

        /// <summary>
        /// Gets a value indicating whether the grammar has been initialized.
        /// </summary>
        protected bool IsGrammarInitialized { get; private set; }

        private void EnsureGrammar()
        {
            // Locking the instance makes concurrent first parses load the grammar only once. The
            // flag is set only after InitializeGrammar returns, so a load that throws is retried
            // on the next parse.
            lock (this)
            {
                if (!IsGrammarInitialized)
                {
                    InitializeGrammar();
                    IsGrammarInitialized = true;
                }
            }
        }

        protected virtual void InitializeGrammar()
        {
            var type = GetType();
            // The grammar is the embedded resource named by the type's full name plus ".grammar".
            // NamespaceImport and AssemblyImport attributes on the concrete type supply extra
            // namespaces and assemblies for the grammar context.
            var grammarResourceName = type.FullName + ".grammar";
            var namespaceImports = AttributeExtensions.GetCustomAttributes<NamespaceImportAttribute>(type);
            var importedNamespaces = Array.ConvertAll(namespaceImports, a => a.Namespace);
            var assemblyImports = AttributeExtensions.GetCustomAttributes<AssemblyImportAttribute>(type);
            var importedAssemblies = Array.ConvertAll(assemblyImports, a => a.Assembly);
            InitializeFromResource(grammarResourceName, importedAssemblies, importedNamespaces);
        }

        public IEnumerable<ParserPath> FindPossiblePaths(ParserState state)
        {
            ArgumentValidation.CheckNullArgument("state", state);

            // This is the state's lookahead token; its tag decides which child nodes the paths may
            // move to.
            var token = state.NextToken;
            string tag = token.Tag;
            return FindPossiblePaths(state, tag);
        }

        public IEnumerable<ParserPath> FindPossiblePaths(ParserState state, string matchTag)
        {
            ArgumentValidation.CheckNullArgument("state", state);
            ArgumentValidation.CheckNullArgument("matchTag", matchTag);

            var token = state.NextToken;

            var paths = new List<ParserPath>();
            // Each existing path can fork into several steps: one for the child that matches the
            // tag itself, and one for each conversion whose source tag is this tag and whose
            // result tag has a child at the current node. A path with no matching child is
            // dropped.
            foreach (ParserPath previousPath in state.PossiblePaths)
            {
                var node = previousPath.CurrentNode[matchTag];
                var newNodes = new List<ParserStep>();
                if (node != null)
                {
                    newNodes.Add(new ParserStep(node, token));
                }
                var conversions = Conversions.Where(c => c.MatchTag == matchTag);
                foreach (ConversionRule conversion in conversions)
                {
                    node = previousPath.CurrentNode[conversion.ResultTag];
                    if (node != null)
                    {
                        // The conversion is stored on the step alongside the token it was applied
                        // to.
                        newNodes.Add(new ParserStep(node, token, conversion));
                    }
                }
                foreach (ParserStep newStep in newNodes)
                {
                    paths.Add(previousPath + newStep);
                }
            }
            // The new paths are then extended through any optional branches, so a path can stand
            // just past omitted elements before the next token is tried.
            return FindOptionalPaths(paths);
        }

        public ConversionRule FindConversion(string sourceTag, string targetTag)
        {
            ArgumentValidation.CheckNullArgument("sourceTag", sourceTag);
            ArgumentValidation.CheckNullArgument("targetTag", targetTag);

            // Returns the first conversion, in insertion order, that maps sourceTag to targetTag,
            // or null when none does.
            foreach (ConversionRule conversion in Conversions)
            {
                if (conversion.MatchTag == sourceTag && conversion.ResultTag == targetTag)
                {
                    return conversion;
                }
            }
            return null;
        }

        public ParserState CreateRootState(Token token)
        {
            ArgumentValidation.CheckNullArgument("token", token);

            // The root path is also expanded through optional branches, so a rule that begins with
            // optional elements can match its first present element.
            var path = new ParserPath(RootNode);
            var possiblePaths = FindOptionalPaths(new[] { path });
            return new ParserState(possiblePaths, token);
        }

        /// <summary>
        /// Returns the given set of paths along with those that might be possible
        /// by treating optional tags as empty.
        /// </summary>
        public IEnumerable<ParserPath> FindOptionalPaths(IEnumerable<ParserPath> paths)
        {
            ArgumentValidation.CheckNullArgument("paths", paths);

            // Breadth-first expansion: each dequeued path is kept, and each child of its node with
            // a "?" tag puts a longer path with a token-less step back on the queue. Chains expand
            // transitively: from node A with child B?, which itself has child C?, the result holds
            // paths ending at A, A→B? and A→B?→C?. Each step goes one level deeper into the tree,
            // so the queue empties.
            var pathQueue = new Queue<ParserPath>(paths);
            var newPaths = new List<ParserPath>();
            while (pathQueue.Count > 0)
            {
                var previousPath = pathQueue.Dequeue();
                newPaths.Add(previousPath);
                foreach (var node in previousPath.CurrentNode)
                {
                    if (IsTagOptional(node.MatchTag))
                    {
                        // A null token marks the element as absent; Parse checks for this on a
                        // path's first step when it picks a rule.
                        var newStep = new ParserStep(node, null);
                        var newPath = previousPath + newStep;
                        pathQueue.Enqueue(newPath);
                    }
                }
            }
            return newPaths;
        }

        /// <summary>
        /// This is an iterator, so none of the body, including the argument check and the grammar
        /// load, runs until the caller starts enumerating.
        /// </summary>
        private IEnumerable<Token> Parse(IEnumerable<Token> source, IDictionary<object, Token> tokenValueTable)
        {
            ArgumentValidation.CheckNullArgument("source", source);

            EnsureGrammar();

            var ctx = new ParserContext(source, this, tokenValueTable);

            // The loop continues unless input is exhausted with no outer frame left, and in any
            // case while the current frame still holds tokens that may yet be reduced.
            while (!(ctx.End && ctx.PreviousFrame == null) || ctx.CurrentFrame.TokenCount > 0)
            {
                // Skip tokens in front of the lookahead are passed over, so they never take part
                // in matching.
                while (IsSkipToken(ctx.CurrentToken))
                {
                    ctx.Skip();
                }

                // At end of input, states waiting on a skip token can never advance, so they are
                // popped and the loop is evaluated again.
                if (ctx.End && ctx.CurrentFrame.StateCount > 0 && IsSkipToken(ctx.CurrentFrame.PeekState().NextToken))
                {
                    while (ctx.CurrentFrame.StateCount > 0 &&
                        IsSkipToken(ctx.CurrentFrame.PeekState().NextToken))
                        ctx.CurrentFrame.PopState();
                    continue;
                }

                // Each path found means the current token can extend a candidate rule; Match
                // advances the context along them.
                var paths = FindPossiblePaths(ctx.CurrentState);
                if (paths.Count() != 0)
                {
                    ctx.Match(paths);
                }
                else
                {
                    // No state is left to reduce. At top level, where nothing matches the token,
                    // it is passed through unchanged and dropped. In a nested frame an error token
                    // is yielded instead, and parsing stops if the input is exhausted.
                    if (ctx.CurrentFrame.StateCount == 0)
                    {
                        if (ctx.PreviousFrame == null)
                        {
                            yield return ctx.CurrentToken;
                            ctx.Drop();
                            continue;
                        }

                        yield return ctx.Error();
                        if (ctx.End)
                        {
                            yield break;
                        }
                        continue;
                    }

                    ParserPath bestPath = null;

                    // Prefer the shortest reduced path in the hopes that it might suffice
                    foreach (var path in ctx.CurrentState.PossiblePaths)
                    {
                        // A path qualifies when its node ends a rule. The exception is a
                        // one-element rule whose result tag equals the tag of the token it would
                        // consume, since reducing it yields a token of the same tag again. A first
                        // step with a null token, meaning an omitted optional element, always
                        // qualifies.
                        if (path.CurrentNode.Rule != null && (path.Steps.First().Token == null || path.CurrentNode.Rule.ResultTag != path.Steps.First().Token.Tag || path.CurrentNode.Rule.Elements.Count() != 1))
                        {
                            bestPath = path;
                            break;
                        }
                    }

                    if (bestPath != null)
                    {
                        ErrorToken error;
                        // The rule runs on the chosen path; any error it reports is yielded, and
                        // parsing continues from the resulting state.
                        ctx.ExecuteRule(bestPath, false, out error);
                        if (error != null)
                        {
                            yield return error;
                        }
                        continue;
                    }

                    // Nothing can be reduced and only the end marker lies ahead, so a frame
                    // holding exactly one token is taken as the finished result.
                    if (ctx.CurrentToken.Tag == EndOfStreamTag && ctx.CurrentFrame.TokenCount == 1)
                    {
                        yield return ctx.CurrentFrame.GetTokens().First();
                        break;
                    }

                    // Otherwise a new frame is started, so the current token can begin a rule of
                    // its own.
                    ctx.PushFrame();
                }
            }

            // After the loop, a leftover current token is emitted unless it is the end-of-stream
            // marker.
            if (ctx.CurrentToken.Tag != EndOfStreamTag)
            {
                yield return ctx.CurrentToken;
            }
        }

        public IEnumerable<Token> Parse(TextSource source, IDictionary<object, Token> tokenValueTable = null)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }
            // Unlike in the private overload, the tokenizer is created at call time, so a missing
            // ".tokens" resource throws before any enumeration.
            var tokens = Tokenizer.Tokenize(source, null);
            return Parse(tokens, tokenValueTable);
        }

        public IEnumerable<Token> Parse(Stream stream, IDictionary<object, Token> tokenValueTable = null)
        {
            ArgumentValidation.CheckNullArgument("stream", stream);

            var reader = new StreamReader(stream);
            return Parse(reader, tokenValueTable);
        }

        public IEnumerable<Token> Parse(TextReader reader, IDictionary<object, Token> tokenValueTable = null)
        {
            ArgumentValidation.CheckNullArgument("reader", reader);

            var source = new TextReaderSource(reader);
            return Parse(source, tokenValueTable);
        }

        public IEnumerable<Token> Parse(string text, IDictionary<object, Token> tokenValueTable = null)
        {
            // A null text makes StringReader throw ArgumentNullException right away.
            var reader = new StringReader(text);
            return Parse(reader, tokenValueTable);
        }

        protected virtual MethodInfo GetMethodForAction(string actionName)
        {
            var type = GetType();
            // Matching ignores case and covers both public and non-public instance methods; the
            // result is null when no method matches.
            var method = type.GetMethod(actionName, BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            return method;
        }

        protected void InitializeFromResource(string resourceName, Assembly[] assemblies = null, string[] additionalNamespaces = null)
        {
            var stream = GetType().Assembly.GetManifestResourceStream(resourceName);
            var reader = new StreamReader(stream);

            var type = GetType();
            var dAssembly = type.Assembly;
            // Debug mapping is tried only when the parser's assembly has DebuggableAttribute and
            // the calling frame reports a source file name.
            var hasDInfo = dAssembly.IsDefined(typeof(DebuggableAttribute), true);
            string resourceFilePath = null;
            if (hasDInfo)
            {
                // Frame 1 is the caller of this method; the grammar file path is built next to
                // that caller's source file.
                var frame = new StackFrame(1, true);
                var callingFile = frame.GetFileName();
                if (callingFile != null)
                {
                    // Strips the namespace and its dot, so "A.B.MyParser.grammar" in namespace A.B
                    // gives "MyParser.grammar".
                    var resourceBaseName = resourceName.Substring(type.Namespace.Length + 1);
                    resourceFilePath = Path.Combine(Path.GetDirectoryName(callingFile), resourceBaseName);
                }
            }

            // A non-null path turns on generation of the debugger surrogate type in
            // InitializeFromText.
            InitializeFromText(reader, resourceFilePath, assemblies, additionalNamespaces);
        }

        protected void InitializeFromText(StreamReader grammarSource, Assembly[] assemblies, string[] additionalNamespaces)
        {
            InitializeFromText(grammarSource, null, assemblies, additionalNamespaces);
        }

        private GrammarContext GrammarContext { get; set; }

        protected void InitializeFromText(StreamReader grammarSource, string grammarSourceFilePath, Assembly[] assemblies, string[] namespaces)
        {
            ArgumentValidation.CheckNullArgument("grammarSource", grammarSource);

            var tokenValueTable = new Dictionary<object, Token>();
            // The shared GrammarParser parses the grammar text. tokenValueTable maps each produced
            // value back to the token it came from, and is used below to copy source text onto the
            // rulesets.
            var rulesetIR = GrammarParser.Parse(new TextReaderSource(grammarSource), tokenValueTable);

            if (GrammarContext == null)
            {
                // The context is created only on the first call and reused afterwards, so it keeps
                // the type and the token table from that call.
                GrammarContext = new GrammarContext(GetType(), tokenValueTable);
            }

            var ctx = GrammarContext;

            var type = GetType();
            ctx.AddAssemblyReference(type.Assembly);
            ctx.AddNamespaceImport(type.Namespace);

            if (assemblies != null)
            {
                foreach (var assembly in assemblies)
                {
                    ctx.AddAssemblyReference(assembly);
                }
            }

            if (namespaces != null)
            {
                foreach (var ns in namespaces)
                {
                    ctx.AddNamespaceImport(ns);
                }
            }

            // Every tokenizer pattern tag is declared as string-valued in the grammar; this is why
            // the tokenizer must exist before the grammar is built.
            foreach (var pattern in Tokenizer.GetAllPatterns())
            {
                ctx.DefineTagMapping(pattern.Tag, typeof(string));
            }

            var rulesets = new List<RulesetDefinition>();
            // A result token may hold one RulesetDefinition or a sequence of them; any error token
            // aborts the load and reports its source text.
            foreach (var token in rulesetIR)
            {
                var errorToken = token as ErrorToken;
                if (errorToken != null)
                {
                    throw new InvalidOperationException(
                        string.Format("The grammar contains a syntax error near: {0}", errorToken.SourceText));
                }
                else
                {
                    var tokenValue = token.Value as RulesetDefinition;
                    if (tokenValue != null)
                    {
                        var ruleToken = tokenValueTable[tokenValue];

                        rulesets.Add(tokenValue);

                        tokenValue.SourceText = ruleToken.SourceText;
                        tokenValue.Prepare(ctx);
                    }
                    else
                    {
                        var listValue = token.Value as IEnumerable<RulesetDefinition>;
                        if (listValue != null)
                        {
                            foreach (var item in listValue)
                            {
                                var ruleset = item;
                                if (ruleset != null)
                                {
                                    var ruleToken = tokenValueTable[ruleset];

                                    rulesets.Add(ruleset);

                                    ruleset.SourceText = ruleToken.SourceText;
                                    ruleset.Prepare(ctx);
                                }
                            }
                        }
                    }
                }
            }

            // Realize runs only after every ruleset has been prepared, so each realization works
            // against a context that already holds all of them.
            foreach (var ruleset in rulesets)
            {
                ruleset.Realize(ctx, null, null);
            }

            // Errors gathered during preparation and realization are thrown together.
            if (ctx.Errors.Count > 0)
            {
                throw new GrammarException(ctx.Errors);
            }

            IEnumerable<Rule> rules = ctx.GetRules();

            if (grammarSourceFilePath != null)
            {
                // Builds a collectible dynamic assembly whose methods carry sequence points into
                // the grammar file, so a debugger can show the grammar text and the labelled
                // arguments while a rule action runs.
                var surrogateAssemblyName = new AssemblyName(GetType().FullName + ".Surrogate");
                var surrogateDomain = AppDomain.CurrentDomain;
                var surrogateAssembly = surrogateDomain.DefineDynamicAssembly(surrogateAssemblyName, AssemblyBuilderAccess.RunAndCollect);
                var surrogateModule = surrogateAssembly.DefineDynamicModule("Surrogate", true);
                var sourceDocument = surrogateModule.DefineDocument(grammarSourceFilePath, Guid.Empty, Guid.Empty, SymDocumentType.Text);
                var surrogateType = surrogateModule.DefineType(surrogateAssemblyName.Name, TypeAttributes.Public, typeof(ActionSurrogate));
        
                var surrogateSource = new ActionSurrogate();        
                var surrogateRegisterMethodInfo = ((Action<int, MethodInfo>)surrogateSource.RegisterSurrogate).Method;
                var surrogateExecuteMethodInfo = ((Func<int, object[], object>)surrogateSource.ExecuteAction).Method;
                var surrogateBaseCtorInfo = typeof(ActionSurrogate).GetConstructor(Type.EmptyTypes);
                var methodGetFromHandleInfo = ((Func<RuntimeMethodHandle, MethodBase>)MethodBase.GetMethodFromHandle).Method;
        
                var surrogateCtor = surrogateType.DefineConstructor(MethodAttributes.Public, CallingConventions.HasThis, Type.EmptyTypes);
                var surrogateCtorIL = surrogateCtor.GetILGenerator();
                surrogateCtorIL.Emit(OpCodes.Ldarg_0);
                surrogateCtorIL.Emit(OpCodes.Call, surrogateBaseCtorInfo);

                // Ids count every rule, conversions included, and the second loop counts the same
                // way, so the ids stay aligned: for rules [reduction, conversion, reduction] the
                // reductions get ids 1 and 3, and id 2 is unused.
                int i = 0;
                foreach (var rule in rules)
                {
                    var sourceRange = ctx.GetRuleSourceRange(rule);
                    int actionId = ++i;
                    MethodBuilder surrogateAction;
                    var reductionRule = rule as ReductionRule;
        
                    if (reductionRule != null)
                    {
                        surrogateAction = surrogateType.DefineMethod("Surrogate" + i, MethodAttributes.Public, typeof(object), new [] { typeof(object[]) });
                        surrogateAction.DefineParameter(1, ParameterAttributes.None, "args");
                    }
                    else
                    {
                        continue;
                    }

                    var surrogateActionIL = surrogateAction.GetILGenerator();

                    int it = 0;
                    foreach (var element in reductionRule.Elements)
                    {
                        // Each labelled element's argument is copied into a local named after the
                        // label. Unlabelled elements only advance the index, so it always equals
                        // the element's position in args.
                        if (!string.IsNullOrEmpty(element.Label))
                        {                                    
                            var localBuilder = surrogateActionIL.DeclareLocal(typeof(object));
                            localBuilder.SetLocalSymInfo(element.Label);
                            surrogateActionIL.Emit(OpCodes.Ldarg_1);
                            surrogateActionIL.Emit(OpCodes.Ldc_I4, it);
                            surrogateActionIL.Emit(OpCodes.Ldelem_Ref);
                            surrogateActionIL.Emit(OpCodes.Stloc, localBuilder);
                        }
                        it++;
                    }

                    // The sequence point covers the rule's range in the grammar, converting
                    // zero-based line and position values into the one-based numbers that debug
                    // symbols use.
                    surrogateActionIL.MarkSequencePoint(sourceDocument, sourceRange.StartLocation.LineIndex + 1, sourceRange.StartLocation.Position + 1, sourceRange.EndLocation.LineIndex + 1, sourceRange.EndLocation.Position + 1);
                    // The method body forwards to ExecuteAction(actionId, args) and returns its
                    // result.
                    surrogateActionIL.Emit(OpCodes.Ldarg_0);
                    surrogateActionIL.Emit(OpCodes.Ldc_I4, actionId);
                    surrogateActionIL.Emit(OpCodes.Ldarg_1);
                    surrogateActionIL.Emit(OpCodes.Call, surrogateExecuteMethodInfo);
                    surrogateActionIL.Emit(OpCodes.Ret);

                    // For each action, the generated constructor calls RegisterSurrogate(actionId,
                    // method), resolving the method from its token at run time.
                    surrogateCtorIL.Emit(OpCodes.Ldarg_0);
                    surrogateCtorIL.Emit(OpCodes.Ldc_I4, actionId);
                    surrogateCtorIL.Emit(OpCodes.Ldtoken, surrogateAction);
                    surrogateCtorIL.Emit(OpCodes.Call, methodGetFromHandleInfo);
                    surrogateCtorIL.Emit(OpCodes.Castclass, typeof(MethodInfo));
                    surrogateCtorIL.Emit(OpCodes.Call, surrogateRegisterMethodInfo);
                }

                surrogateCtorIL.Emit(OpCodes.Ret);

                var surrogateTypeT = surrogateType.CreateType();
                // Creating the instance runs that constructor, so every surrogate method is
                // registered before any rule action is.
                surrogateSource = (ActionSurrogate)Activator.CreateInstance(surrogateTypeT);

                i = 0;
                var newRules = new List<Rule>();
                foreach (Rule rule in rules)
                {
                    var actionId = ++i;
                    var reductionRule = rule as ReductionRule;
                    if (reductionRule != null)
                    {
                        // Each reduction rule is rebuilt with a ParserSurrogateAction for the same
                        // id, and its own action is registered under that id, so running the rule
                        // goes through the generated method.
                        var surrogateRuleAction = new ParserSurrogateAction(surrogateSource, actionId);
                        surrogateSource.RegisterAction(actionId, reductionRule.Action);
                        var surrogateRule = new ReductionRule(rule.ResultTag, reductionRule.Elements, surrogateRuleAction, reductionRule.Scope);
                        newRules.Add(surrogateRule);
                    }
                    else
                    {
                        newRules.Add(rule);
                    }
                }
                rules = newRules;
            }

            foreach (Rule rule in rules)
            {
                // AddRule sends reductions into the node tree and conversions into the conversion
                // list.
                AddRule(rule);
            }

            // Each list tag is split into its item and separator tags, and expands into two extra
            // reduction rules that are added straight to the tree.
            foreach (var listTag in ctx.ListTags)
            {
                string singleTag, separatorTag;
                ctx.ParseListTag(listTag, out singleTag, out separatorTag);
                ReductionRule rule1;
                ReductionRule rule2;
                ctx.CreateListRules(singleTag, separatorTag, out rule1, out rule2);
                AddReductionRule(rule1);
                AddReductionRule(rule2);
            }
        }
    }
}
