/*
 * Sets each of KeyMap's three properties once and expects PropertyChanged to name each one, in the
 * order set.
 */
using System.Collections.Generic;
using Xunit;

namespace ProfileCreator.Tests
{
    public class KeyMapTests
    {
        [Fact]
        public void SettersRaisePropertyChangedWithTheirOwnNames()
        {
            KeyMap keyMap = new KeyMap("1", "", "AVK_1");
            List<string> changed = new List<string>();
            keyMap.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

            keyMap.PCKey = "2";
            keyMap.ControlKey = "Ctrl";
            keyMap.BrewKey = "AVK_2";

            // Comparing whole sequences also rejects extra or reordered events.
            Assert.Equal(new[] { "PCKey", "ControlKey", "BrewKey" }, changed);
        }
    }
}
