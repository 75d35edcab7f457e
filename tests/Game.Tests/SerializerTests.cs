/*
 * Round-trips save data and city data through the game's Serializer. SaveObjectGraph and
 * LoadObjectGraph write and read a temporary JSON file that is deleted afterwards. The tests check
 * the file's text as well as the objects read back. ParseJsonFast is given the same city document
 * twice: once as UTF-8 bytes with a leading BOM, and once as a string without it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using com.drarezo.operator112.gamelogic.storyModules;
using com.drarezo.operator112.webservices;
using com.drarezo.utilities;
using Xunit;

namespace Game.Tests
{
    public class SerializerTests
    {
        // A save goes through FullSerializer's format: the derived event gets "$type", the enum its name,
        // and the event listed twice and the DutyDays shared by two specifications come back as the same objects.
        [Fact]
        public void ObjectGraphKeepsDerivedTypesEnumsAndSharedReferences()
        {
            // This one DutyDays instance is referenced by both specifications.
            var days = new DutyDays { days = new List<int> { 3, 5 }, hasWildcard = true };
            var scripted = new ScriptedEvent
            {
                id = "ev_fire", order = 2, expr = "calls > 3", mode = ScriptedEventMode.MANAGEMENT, DutyDays = days,
                parameters = new EventParams { data = new[] { new EventParam { name = "district", value = "7", x = 1.5f } } },
            };
            var plain = new DutyObjectSpecification { id = "plain", timeToStart = 12.5f, DutyDays = days };
            string path = Path.Combine(Path.GetTempPath(), "serializer-test-" + Guid.NewGuid().ToString("N") + ".json");
            try
            {
                // The list holds scripted twice, at positions 0 and 2.
                Serializer.SaveObjectGraph(path, new List<DutyObjectSpecification> { scripted, plain, scripted });
                string json = File.ReadAllText(path);
                Assert.Contains("\"$type\": \"com.drarezo.operator112.gamelogic.storyModules.ScriptedEvent\"", json);
                Assert.Contains("\"mode\": \"MANAGEMENT\"", json);
                // A "$ref" in the text shows that a repeated object is written as a reference.
                Assert.Contains("\"$ref\": \"", json);

                var back = Serializer.LoadObjectGraph<List<DutyObjectSpecification>>(path);
                var ev = Assert.IsType<ScriptedEvent>(back[0]);
                Assert.Equal(ScriptedEventMode.MANAGEMENT, ev.mode);
                Assert.Equal("calls > 3", ev.expr);
                Assert.Equal(1.5f, ev.parameters.data[0].x);
                Assert.IsType<DutyObjectSpecification>(back[1]);
                Assert.Equal(12.5f, back[1].timeToStart);
                // The references come back as shared instances, not as separate copies.
                Assert.Same(back[0], back[2]);
                Assert.Same(back[0].DutyDays, back[1].DutyDays);
                Assert.Equal(new List<int> { 3, 5 }, back[1].DutyDays.days);
            }
            finally { File.Delete(path); }
        }

        // City data from the server or a file: exact member names, nullable numbers, jagged arrays, enums by name,
        // unknown members skipped, and the class's own defaults kept where the JSON says nothing.
        [Fact]
        public void ParseJsonFastReadsDistrictsData()
        {
            const string json = "\uFEFF{\"name\":\"Testville\",\"bigCity\":true,\"bbox\":{\"xMin\":1.5,\"xMax\":2.5,\"yMin\":3,\"yMax\":4}," +
                "\"initialId\":42,\"lat\":50.06,\"lon\":19.94,\"areas\":[{\"id\":7,\"name\":\"Old Town\",\"intName\":\"Stare Miasto\"," +
                "\"population\":null,\"sqrKm\":2.5,\"roads\":12,\"percPark\":0.25,\"races\":{\"white\":50,\"afam\":25}}]," +
                "\"stagesDistricts\":[[7],[8,9]],\"status\":\"NOT_FOUND\",\"error\":null,\"extra\":{\"a\":[1]}}";

            var data = Serializer.ParseJsonFast<DistrictsData>(Encoding.UTF8.GetBytes(json));

            Assert.Equal("Testville", data.name);
            Assert.True(data.bigCity);
            Assert.Equal(2.5f, data.bbox.xMax);
            Assert.Equal(42L, data.initialId);
            Assert.Equal(ResponseStatus.NOT_FOUND, data.status);
            // stagesDistricts is [[7],[8,9]], so [1][1] is 9, read as a long.
            Assert.Equal(9L, data.stagesDistricts[1][1]);
            var area = Assert.Single(data.areas);
            // area.Name gives the intName value, not the name value.
            Assert.Equal("Stare Miasto", area.Name);
            Assert.Null(area.population);
            Assert.Equal(50f, area.races.white);
            // asian is missing from the JSON, so 33 comes from the class's own default.
            Assert.Equal(33f, area.races.asian);
            Assert.Null(data.climate);
            Assert.Equal("Testville", Serializer.ParseJsonFast<DistrictsData>(json.Substring(1)).name);
        }
    }
}
