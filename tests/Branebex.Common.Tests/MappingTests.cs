/*
 * Exercises three mapping extensions. CloneTo copies properties into an existing object of the
 * same type and returns that object. DynamicCloneTo copies into another type by matching property
 * names. To builds a collection type from a sequence.
 */
using System.Collections.Generic;
using Branebex.Common.Mapping;
using Xunit;

namespace Branebex.Common.Tests
{
    public class MappingTests
    {
        public class Person
        {
            public string Name { get; set; }
            public int Age { get; set; }
        }

        public class PersonView
        {
            public string Name { get; set; }
            public string Note { get; set; }
        }

        [Fact]
        public void MappingExtensionsCopyProperties()
        {
            var source = new Person { Name = "Ann", Age = 30 };
            var target = new Person();
            Assert.Same(target, source.CloneTo(target));
            Assert.Equal("Ann", target.Name);
            Assert.Equal(30, target.Age);

            var view = new PersonView { Note = "kept" };
            // PersonView has no Age and Person has no Note, so only Name is copied and Note keeps
            // "kept".
            source.DynamicCloneTo(view);
            Assert.Equal("Ann", view.Name);
            Assert.Equal("kept", view.Note);

            var list = new[] { source, target }.To<List<Person>, Person>();
            Assert.Equal(new[] { source, target }, list);
            // A null source sequence gives null, not an empty list.
            Assert.Null(((IEnumerable<Person>)null).To<List<Person>, Person>());
        }
    }
}
