/*
 * Supplies an XPath context with two case-insensitive boolean functions under the prefix "f": eq
 * tests whether the current node's name equals a given name, and fnd walks down a slash-separated
 * path of node names. GetInstance builds the context on the document's own name table and
 * registers the prefix. The XPath engine calls ResolveFunction to get an object for each function.
 * A FindFunction object keeps Level, SubLevel and PathNodes between its Invoke calls, so its
 * answer depends on the nodes it was called on before.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;

namespace PSConnector.Utils
{
    class CaseInsensetiveContext : XsltContext
    {
        public CaseInsensetiveContext()
        { }

        public CaseInsensetiveContext(NameTable table)
            : base(table)
        { }

        /// <summary>
        /// Returns null for a null document. The cast throws InvalidCastException if the document's
        /// name table is not a NameTable.
        /// </summary>
        public static XsltContext GetInstance(XmlDocument document)
        {
            if (document != null)
            {
                CaseInsensetiveContext result = new CaseInsensetiveContext((NameTable)document.NameTable);
                // Maps the prefix "f" to the namespace that ResolveFunction checks, so a query can
                // call f:eq(...) or f:fnd(...).
                result.AddNamespace("f", EqualsFunction.Namespace);

                return result;
            }
            return null;
        }

        public override bool Whitespace
        {
            get { return true; } // Must return true, default is false
        }

        /// <summary>
        /// Every pair of documents is reported as being in the same order.
        /// </summary>
        public override int CompareDocument(string baseUri, string nextbaseUri)
        {
            return 0;
        }

        public override bool PreserveWhitespace(XPathNavigator node)
        {
            return true; // must return true, default is false
        }

        public override IXsltContextFunction ResolveFunction(string prefix, string name,
                                                             XPathResultType[] argTypes)
        {
            IXsltContextFunction result = null; // Must return null, if function is not found by this extension                                                                        
            // Both function classes declare the same namespace string, so this one check covers eq
            // and fnd.
            if (LookupNamespace(prefix) == EqualsFunction.Namespace)
            {
                if (name == EqualsFunction.FunctionName)
                {
                    result = new EqualsFunction();
                }
                // A name can match at most one of the two constants, so only one object is ever
                // assigned.
                if (name == FindFunction.FunctionName)
                {
                    result = new FindFunction();
                }
            }

            return result;
        }

        public override IXsltContextVariable ResolveVariable(string prefix, string name)
        {
            return null; // Must return null
        }


        /// <summary>
        /// Implementing XsltContextFunctions interface
        /// xsl query should be like following:
        /// f:eq["Node.New_Name"]
        /// </summary>

        class EqualsFunction : IXsltContextFunction
        {
            public const string Namespace = "http://local/";
            public const string FunctionName = "eq";

            /// <summary>
            /// Declares one string argument, which matches Minargs and Maxargs of 1.
            /// </summary>
            private XPathResultType[] _argTypes = new XPathResultType[] { XPathResultType.String };

            public XPathResultType[] ArgTypes
            {
                get { return _argTypes; }
            }

            /// <summary>
            /// A string argument is returned unchanged. For a node-set, the name of its first node
            /// is returned, not its text, and an empty node-set gives an empty string. Any other
            /// type, such as a number or boolean, throws.
            /// </summary>
            private string GetStringFromInvokeArgument(object arg)
            {
                string result = string.Empty;

                if (arg is string)
                {
                    result = arg as string;
                }
                else if (arg is XPathNodeIterator)
                {
                    XPathNodeIterator iterator = (XPathNodeIterator)arg;
                    if (iterator.MoveNext())
                        result = iterator.Current.Name;
                }
                else
                {
                    throw new ArgumentException("eq() only support node path or string arguments");
                }

                return result;
            }

            public Object Invoke(XsltContext xsltContext, Object[] args, XPathNavigator docContext)
            {
                if (args.Length != 1)
                    throw new ArgumentException("eq() only takes one arguments");

                string attributeName = GetStringFromInvokeArgument(args[0]);
                string navigatorName = docContext.Name;
                // The comparison is ordinal and ignores case, so "Node.New_Name" matches a node
                // named "node.new_name".
                return String.Equals(attributeName, navigatorName, StringComparison.OrdinalIgnoreCase);
            }

            public int Maxargs
            {
                get { return 1; }
            }

            public int Minargs
            {
                get { return 1; }
            }

            public XPathResultType ReturnType
            {
                get { return XPathResultType.Boolean; }
            }
        }

        /// <summary>
        /// Implementing XsltContextFunctions interface
        /// xsl query should be like following:
        /// f:fnd['Tree/Node']
        /// </summary>

        class FindFunction : IXsltContextFunction
        {
            public const string Namespace = "http://local/";
            public const string FunctionName = "fnd";

            private XPathResultType[] _argTypes = new XPathResultType[] { XPathResultType.String };
            /// <summary>
            /// Level is the index in PathNodes of the segment expected at the current depth.
            /// SubLevel counts the MoveToFirstChild steps that have not yet been undone.
            /// </summary>
            protected int Level;
            protected int SubLevel;
            protected string[] PathNodes;

            public XPathResultType[] ArgTypes
            {
                get { return _argTypes; }
            }

            private string GetStringFromInvokeArgument(object arg)
            {
                string result = string.Empty;

                if (arg is string)
                {
                    result = arg as string;
                }
                else if (arg is XPathNodeIterator)
                {
                    XPathNodeIterator iterator = (XPathNodeIterator)arg;
                    if (iterator.MoveNext())
                        result = iterator.Current.Name;
                }
                else
                {
                    throw new ArgumentException("eq('node path') function only support node path or string arguments");
                }

                return result;
            }

            public Object Invoke(XsltContext xsltContext, Object[] args, XPathNavigator docContext)
            {
                if (args.Length != 1)
                    throw new ArgumentException("fnd() only takes one arguments");

                string pathToRoot = GetStringFromInvokeArgument(args[0]);
                // The path is split only on the first call, so later calls keep that path even if
                // they pass a different argument. The separators are backslash, slash, pipe and
                // colon, and empty pieces are dropped. For example, "Tree/Node" becomes
                // ["tree","node"].
                if (PathNodes == null)
                    PathNodes = pathToRoot.ToLowerInvariant().Split("\\/|:".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                // scan xml for path nodes sequentially
                if (PathNodes != null && PathNodes.Length > Level)
                {
                    string nodeName = docContext.Name.ToLowerInvariant();
                    // While the current node matches the expected segment, the loop advances.
                    // Trace with the path tree/node, called on <Tree> whose first child is <Node>:
                    // "tree" matches and Level becomes 1. The navigator moves to <Node> and
                    // SubLevel becomes 1. "node" matches and Level becomes 2, which equals the
                    // length. Level is then set back to 1 and the call returns true.
                    while (String.Equals(PathNodes[Level], nodeName))
                    {
                        Level++;
                        if (Level < PathNodes.Length)
                        {
                            // not last node, need to move deeper
                            if (docContext.MoveToFirstChild())
                            {
                                SubLevel++;
                            }
                            else
                                break;
                        }
                        else
                        {
                            // move back from last node
                            // we need last node only
                            Level--;
                            return true;
                        }
                        nodeName = docContext.Name.ToLowerInvariant();
                    }
                }
                // After a miss, the navigator unwinds toward the first ancestor that has a
                // following sibling, so scanning can continue at that level.
                bool done = false;
                // if not last node and time to scan something else at this level
                // or last node not found, move deeper
                while (SubLevel > 0 && !done)
                {
                    // MoveToNext followed by MoveToPrevious only tests whether a sibling exists,
                    // and leaves the navigator where it was.
                    if (docContext.MoveToNext())
                    {
                        // move back
                        docContext.MoveToPrevious();
                        done = true;
                    }
                    else if (docContext.MoveToParent())
                    {
                        // we move back till at least one tree level further that path
                        // or root that is at least one level deeper than this node
                        SubLevel--;
                        // Level is decremented together with SubLevel, which keeps the expected
                        // segment in step with the depth after moving up.
                        Level--;
                        continue;
                    }
                    else
                    {
                        // no parent left, stop scanning
                        SubLevel = 0;
                        break;
                    }
                }

                // last node not found or error in context
                return false;
            }

            public int Maxargs
            {
                get { return 1; }
            }

            public int Minargs
            {
                get { return 1; }
            }

            public XPathResultType ReturnType
            {
                get { return XPathResultType.Boolean; }
            }
        }
    }
}
