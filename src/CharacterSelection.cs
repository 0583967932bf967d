/*
 * Keeps track of which playable character is active and switches between them. Only the selected
 * character's prefab is active. A switch also changes the background and moves the beam weapon
 * onto the new character's firing point.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class CharacterInfo {
  public string name;
  public GameObject prefab;
  public Sprite background;
}

public class CharacterSelection : MonoBehaviour
{
    public static CharacterSelection instance;

    public CharacterInfo[] chars;

    private int characterIndex;

    void Awake() {
      instance = this;
      // The saved index is used directly, so it must lie within chars.
      characterIndex = GameData.GetCharacter();
      chars[characterIndex].prefab.SetActive(true);
    }

    public int GetCurrent() {
      return characterIndex;
    }

    public string GetCharacterName(int index) {
      return chars[index].name;
    }

    public int GetCharacterCount() {
      return chars.Length;
    }

    public void SelectNextCharacter() {
      // Selection wraps around: with three characters, next from 2 gives 0 and previous from 0
      // gives 2.
      SelectIndexedCharacter((characterIndex + 1) >= chars.Length ? 0 : (characterIndex + 1));
    }

    public void SelectPreviousCharacter() {
      SelectIndexedCharacter((characterIndex <= 0) ? (chars.Length - 1) : (characterIndex - 1));
    }

    public void SelectIndexedCharacter(int index) {
      // This calls the project's Debug class, whose Assert has an empty body, so an out-of-range
      // index fails at the array access below.
      Debug.Assert((index >= 0) && (index < chars.Length));

      int prevChar = characterIndex;
      characterIndex = index;
      
      // Deactivating the old prefab before activating the new one means picking the current index
      // leaves it active.
      chars[prevChar].prefab.SetActive(false);
      chars[characterIndex].prefab.SetActive(true);
      BackgroundSelection.instance.SetBackground(chars[characterIndex].background);
      // The beam is moved onto the new character's firing point so it keeps firing from the
      // visible player.
      BeamLazer.instance.ChangeParent(chars[characterIndex].prefab.GetComponentInChildren<Player>().projectileFiringPoint);
    }
}
