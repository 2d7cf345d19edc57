using System;

// The code that the tests' solution holds: the stand-in IDE reads its code model off this assembly.
namespace Samples
{
    public class Sample
    {
        public int count;

        static Sample()
        {
        }

        public Sample(int size)
        {
            Size = size;
        }

        public int Size { get; set; }

        public void pick(int value)
        {
        }

        public void pick(string value)
        {
        }

        public void pick(Sample value)
        {
        }

        public Func<int> run()
        {
            int local() => count;
            return () => local() + Size;
        }

        public static Sample operator +(Sample a, Sample b)
        {
            return a;
        }

        public class Inner<T>
        {
            public void put(T item)
            {
            }
        }
    }

    public class Box<T>
    {
    }
}
