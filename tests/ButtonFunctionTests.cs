using System;
using EasyClassServer;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EasyClassServer.Tests
{
    public class ButtonFunctionTests
    {
        [Fact]
        public void MenuIsReadWithNestedChildren()
        {
            var jo = JObject.Parse(@"{
                functionCode: 'BALL', functionName: 'class', functionH5Url: null, functionIconUrl: 'i1',
                childMenuList: [
                    { functionCode: 'UP_ATTEND_CLASS', functionName: 'up', functionH5Url: 'http://localhost/up',
                      childMenuList: [ { functionCode: 'LEAF', functionName: 'leaf' } ] }
                ] }");
            var menu = new ButtonFunction(jo);
            Assert.Equal("BALL", menu.Code);
            // A null functionH5Url reads as a null Url.
            Assert.Null(menu.Url);
            Assert.Equal("i1", menu.IconUrl1);
            var child = Assert.Single(menu.children);
            Assert.Equal("http://localhost/up", child.Url);
            Assert.Equal("LEAF", Assert.Single(child.children).Code);
            // A node without childMenuList gets null children, not an empty list.
            Assert.Null(child.children[0].children);
        }

        [Fact]
        public void MissingRequiredFieldThrows()
        {
            // A node missing the other fields fails with NullReferenceException rather than a
            // parse error.
            Assert.Throws<NullReferenceException>(() => new ButtonFunction(JObject.Parse("{ functionCode: 'A' }")));
        }
    }
}
