using com.drarezo.operator112.managers_;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("Host")]
    public class ServicesTests
    {
        // The game's keyboard gate reads the keys that the host feeds: down only in the frame
        // the key went down, held until released, and the WASD axis follows.
        [Fact]
        public void InputManagerSeesFedKeysFrameByFrame()
        {
            Host.Reset();
            Host.PressKey(KeyCode.A);
            Host.Frame();
            Assert.True(InputManager.GetKeyDown(KeyCode.A));
            Assert.Equal(-1f, InputManager.GetAxisHorizontal());
            Host.Frame();
            Assert.False(InputManager.GetKeyDown(KeyCode.A));
            Assert.True(InputManager.GetKey("a"));
            Host.ReleaseKey(KeyCode.A);
            Host.TapKey(KeyCode.Escape);
            Host.Frame();
            Assert.Equal(0f, InputManager.GetAxisHorizontal());
            Assert.True(InputManager.GetKeyDown("escape"));
            Host.Frame();
            Assert.False(InputManager.GetKey(KeyCode.Escape));
        }
    }
}
