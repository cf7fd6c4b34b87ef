/*
 * Gathers validation errors into a tree in which each collector holds a context line plus an
 * ordered mix of error strings and child collectors made by Call. CreateRoot starts the tree for a
 * file, and code passes child collectors down as it descends. ThrowErrors on the root first prunes
 * branches that gathered nothing, then throws one exception whose message is the indented tree.
 */
using Avro;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Turbine.Logging;


namespace GameShared
{
    public class ErrorCollector
    {
        // Indent of 2 spaces per nesting level
        private const int INDENT_LEVEL = 2;

        private string m_context;
        /// <summary>
        /// Holds only strings and ErrorCollector instances; the casts below rely on that.
        /// </summary>
        private List<Object> m_entries;

        private ErrorCollector( string context, ErrorCollector parent = null )
        {
            m_entries = new List<object>();
            m_context = context;

            if( parent != null )
            {
                // Registering with the parent here means a child shows up in the output even
                // though the caller keeps only the returned collector.
                parent.AddChild( this );
            }
        }

        private void AddChild( ErrorCollector child )
        {
            m_entries.Add( child );
        }

        public void Add( string error )
        {
            m_entries.Add( error );
        }

        private bool Any()
        {
            return m_entries.Any();
        }

        private void PruneEmptyChildren()
        {
            List<Object> prunedChildren = new List<object>();

            foreach( var e in m_entries )
            {
                if( e is string )
                {
                    //keep error strings
                    prunedChildren.Add( e );
                }
                else
                {
                    //check for children errors before keeping collector object
                    ErrorCollector childCollector = (ErrorCollector)e;
                    // Pruning runs depth-first, so a child whose own children are all empty is
                    // itself dropped.
                    childCollector.PruneEmptyChildren();
                    if( childCollector.Any() )
                    {
                        prunedChildren.Add( childCollector );
                    }
                }
            }

            m_entries = prunedChildren;
        }

        public void ThrowErrors()
        {
            PruneEmptyChildren();

            if( Any() )
            {
                string errorMessage = BuildErrorString();
                throw new Exception( errorMessage );
            }
        }

        private string BuildErrorString( int indentLevel = 0 )
        {
            StringBuilder builder = new StringBuilder();

            // Example: at level 1 the context gets 2 spaces and its error strings get 4.
            builder.Append( ' ', indentLevel * INDENT_LEVEL );
            builder.AppendLine( m_context );

            foreach( var e in m_entries )
            {
                if( e is string )
                {
                    builder.Append( ' ', (indentLevel + 1) * INDENT_LEVEL );
                    builder.AppendLine( (string)e );
                }
                else
                {
                    ErrorCollector childCollector = (ErrorCollector)e;
                    builder.Append( childCollector.BuildErrorString( indentLevel + 1 ) );
                }
            }

            string errorString = builder.ToString();
            // Each level truncates its own text to 2000 characters, so a parent may cut text a
            // child already truncated; for example, 2500 characters become the first 2000 plus
            // "[... 500 more characters]".
            if( errorString.Length > 2000 )
            {
                errorString = string.Format( "{0} [... {1} more characters]", errorString.Substring( 0, 2000 ), (errorString.Length - 2000) );
            }

            return errorString;
        }

        public ErrorCollector Call( string context )
        {
            return new ErrorCollector( context, this );
        }

        public static ErrorCollector CreateRoot( string filePath )
        {
            return new ErrorCollector( string.Format( "Processing {0}", filePath ) );
        }
    }
}
