using System.IO;
using IxmeZa.SDK.Module.Component;
using UnityEditor.SceneManagement;
using Xunit;

namespace IxmeZa.Tests
{
    public class SceneComponentManagerTests
    {
        [Fact]
        public void SpawnPointComesFromTheEntryComponentOfTheActiveScene()
        {
            string scene = Path.GetTempFileName();
            File.WriteAllText(scene, "{\"objects\":[{\"name\":\"Spawn\",\"position\":[1,2,3],\"rotation\":[0,90,0]," +
                "\"components\":[{\"type\":\"TorreroEntryComponent\",\"ObjectID\":\"e1\"}]}]}");
            EditorSceneManager.OpenScene(scene);
            var manager = new SceneComponentManager();

            Assert.Equal((1f, 2f, 3f), (manager.GetEntryPosition().x, manager.GetEntryPosition().y, manager.GetEntryPosition().z));
            Assert.Equal(90f, manager.GetRotateAngleY());

            File.WriteAllText(scene, "");
            EditorSceneManager.OpenScene(scene);
            Assert.Equal(0f, manager.GetEntryPosition().x + manager.GetEntryPosition().y + manager.GetEntryPosition().z);
            Assert.Equal(0f, manager.GetRotateAngleY());
        }
    }
}
