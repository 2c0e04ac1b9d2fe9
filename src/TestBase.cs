/*
 * Declares an abstract base whose subclasses each implement a parameterless RunTest.
 */
namespace iTor11QALibrary
{
    using iTor11QALibrary;
    using Keithley;


    namespace Reliability
    {

        public abstract class TestBase
        {
            public abstract void RunTest();
        }
    }
}
