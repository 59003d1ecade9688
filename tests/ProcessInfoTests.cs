/*
 * Checks that ProcessInfo raises PropertyChanged for RAM and IsFrozen only when a set changes the
 * stored value.
 */
using System.Collections.Generic;
using ReUnlocker.UI;
using Xunit;

namespace ReUnlocker.Tests
{
    public class ProcessInfoTests
    {
        [Fact]
        public void RaisesPropertyChangedOnlyForRealChanges()
        {
            var row = new ProcessInfo();
            var raised = new List<string?>();
            row.PropertyChanged += (sender, e) => raised.Add(e.PropertyName);

            row.RAM = "12 МБ";
            row.RAM = "12 МБ";
            row.IsFrozen = true;
            row.IsFrozen = true;
            row.RAM = "14 МБ";
            row.IsFrozen = false;

            // Setting a value it already holds raises nothing, so six sets give four events, in
            // the order they were set.
            Assert.Equal(new[] { "RAM", "IsFrozen", "RAM", "IsFrozen" }, raised);
            Assert.Equal("14 МБ", row.RAM);
            Assert.False(row.IsFrozen);
        }
    }
}
