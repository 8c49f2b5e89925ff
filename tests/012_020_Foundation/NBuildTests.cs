/*
 * Runs small Build and ParBuild subclasses to check target ordering, the final and fatal hooks,
 * how logged text is formatted, and how a Par action picks up the arguments of the BeginPar calls
 * around it.
 */
using System;
using System.Collections.Generic;
using NBuild;
using Xunit;

namespace Tests
{
	public class NBuildTests
	{
		class Sample : Build
		{
			public readonly List<string> Ran = new List<string>();
			public bool Fail;
			/// <summary>
			/// The final and fatal hooks are registered in the constructor, before Execute is ever
			/// called.
			/// </summary>
			public Sample() { FINAL( final ); FATAL( fatal ); }
			public void Main() { DEPENDS( compile, link ); Ran.Add( "main" ); }
			void compile() { DEPENDS( prepare ); Ran.Add( "compile" ); }
			void link() { DEPENDS( prepare, compile ); if( Fail ) throw new InvalidOperationException( "{link}" ); Ran.Add( "link" ); }
			void prepare() { Ran.Add( "prepare" ); }
			void skipped() { if( !CONDITION( () => false ) ) return; Ran.Add( "skipped" ); }
			public void WithSkipped() { DEPENDS( skipped ); }
			void final() { Ran.Add( "final" ); }
			void fatal() { Ran.Add( "fatal" ); }
		}

		[Fact]
		public void TargetsRunOnceAfterTheirDependencies()
		{
			var b = new Sample();
			b.Execute( b.Main, b.WithSkipped );
			// Main asks for compile, which runs prepare; link asks for prepare and compile again,
			// but both have already run, so each appears once, then main, then final. The skipped
			// target returns because its CONDITION is false.
			Assert.Equal( new[] { "prepare", "compile", "link", "main", "final" }, b.Ran );
			Assert.DoesNotContain( "skipped", b.Ran );
			Assert.DoesNotContain( "fatal", b.Ran );
		}

		[Fact]
		public void FailureRunsFinalThenFatalAndRethrows()
		{
			var b = new Sample { Fail = true };
			b.AddLogger( new ConsoleLogger( false ) );
			var e = Assert.Throws<InvalidOperationException>( () => b.Execute( b.Main ) );
			Assert.Equal( "{link}", e.Message );
			// link throws before it adds itself, so main never runs. final and then fatal still
			// run, and the original exception comes back out of Execute.
			Assert.Equal( new[] { "prepare", "compile", "final", "fatal" }, b.Ran );
		}

		class Collector : ILogger
		{
			public readonly List<string> Lines = new List<string>();
			public void Error( string m ) => Lines.Add( m );
			public void Warning( string m ) => Lines.Add( m );
			public void Message( string m ) => Lines.Add( m );
			public void Debug( string m ) => Lines.Add( m );
			public void Trace( string m ) => Lines.Add( m );
			public void Build( string m ) => Lines.Add( m );
		}

		[Fact]
		public void MessagesAreFormattedOnlyWhenGivenArguments()
		{
			var log = new Collector();
			var b = new Sample();
			b.AddLogger( log );
			// With no arguments the text passes through as it is, so braces such as {text} are not
			// read as format items.
			b.Error( "raw {text} from an exception" );
			b.Message( "{0}-{1}", 1, 2 );
			Assert.Equal( new[] { "raw {text} from an exception", "1-2" }, log.Lines );
		}

		class Nested : ParBuild
		{
			public readonly System.Collections.Concurrent.ConcurrentBag<string> Ran = new System.Collections.Concurrent.ConcurrentBag<string>();
			public Nested() : base( maxParallel: 2 ) { }
			void pair( int x, int y ) { Ran.Add( x + "," + y ); }
			public void Run()
			{
				BeginPar( 1 ); BeginPar( 2 ); EndPar(); EndPar();
				BeginPar( 3 ); BeginPar( 4 ); Par<int, int>( pair ); EndPar(); EndPar();
				ExecuteBuild();
			}
		}

		[Fact]
		public void ParActionJoinsOnlyTheBranchOpenWhenDeclared()
		{
			var b = new Nested();
			b.Run();
			// pair runs once, with the arguments of the branches open when Par was declared, 3 and
			// 4; the 1 and 2 branches were closed earlier and add nothing.
			Assert.Equal( new[] { "3,4" }, b.Ran );
		}
	}
}
