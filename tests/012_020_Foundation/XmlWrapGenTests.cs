/*
 * Generates C# wrapper source from a sample XML document, compiles it in memory, and reads the
 * same sample back through the generated types. The test runs once without a namespace and once
 * with a default one. Attributes are reached through the _ member and child elements by their
 * names. A repeated element such as item comes back as a sequence.
 */
using System.CodeDom.Compiler;
using System.Linq;
using System.Xml.Linq;
using Microsoft.CSharp;
using XmlWrapGen;
using Xunit;

namespace Tests
{
	public class XmlWrapGenTests
	{
		[Theory]
		[InlineData( "" )]
		[InlineData( " xmlns='urn:t'" )]
		public void GeneratedWrapperCompilesAndReadsTheSample( string ns )
		{
			var sample = XDocument.Parse( "<lib name='L'" + ns + "><item id='1'>a</item><item id='2'>b</item><info>hello</info></lib>" );
			var src = XmlWrapperGenerator.Generate( sample, new GenerateOptions { NameSpace = "Gen", TypeNamePrefix = "X_", TypeNameSuffix = "" } );
			
			// The assembly that holds XWElement is referenced so that the generated code can
			// compile against it.
			var pars = new CompilerParameters( new[] { "System.dll", "System.Core.dll", "System.Xml.dll", "System.Xml.Linq.dll", typeof( XWElement ).Assembly.Location } ) { GenerateInMemory = true };
			var res = new CSharpCodeProvider().CompileAssemblyFromSource( pars, src );
			// Warnings are tolerated; only real errors fail the test.
			Assert.Empty( res.Errors.Cast<CompilerError>().Where( e => !e.IsWarning ) );
			// The type name is the namespace Gen plus the prefix X_ plus the root element name
			// lib.
			dynamic lib = res.CompiledAssembly.GetType( "Gen.X_lib" ).GetMethod( "Create", new[] { typeof( XElement ) } ).Invoke( null, new object[] { sample.Root } );
			Assert.Equal( "L", (string)lib._.name );
			Assert.Equal( "hello", (string)lib.info.Value );
			Assert.Equal( new[] { "1", "2" }, ( (System.Collections.IEnumerable)lib.item ).Cast<dynamic>().Select( i => (string)i._.id ).ToArray() );
		}
	}
}
