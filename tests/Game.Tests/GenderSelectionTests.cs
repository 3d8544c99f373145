using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class GenderSelectionTests : GameTest
    {
        [Fact]
        public void ChoiceIsSavedPerUserAndSurvivesARestart()
        {
            var gender = Engine.CreateAsset<CharacterGenderSelectedSO>(so => so.savePlayerPrefReference = "Gender");
            gender.InitializeSaver(" Ana ");
            gender.genderSelection = 1;
            gender.SaveData();
            PlayerPrefs.Save();

            Restart();
            var again = Engine.CreateAsset<CharacterGenderSelectedSO>(so => so.savePlayerPrefReference = "Gender");
            again.InitializeSaver("ana");
            Assert.Equal(1, again.LoadData());

            var other = Engine.CreateAsset<CharacterGenderSelectedSO>(so => so.savePlayerPrefReference = "Gender");
            other.InitializeSaver("bob");
            Assert.Equal(0, other.LoadData());
        }
    }
}
