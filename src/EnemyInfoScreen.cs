using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Enemy half of the versus screen: the level's first enemy model, its name, the number of enemies
/// and the element it is weak to.
/// </summary>
public class EnemyInfoScreen : MonoBehaviour
{
    // Variables
    private Enemy[] enemies;
    private GameObject enemyObject;
    private Animator enemyAnimator;

    /// <summary>
    /// tileIcons holds one sprite per element, in ElementTypes.Elements order.
    /// </summary>
    public void Init(LevelData data, Sprite[] tileIcons)
    {
        enemies = ScreenManager.Instance.CurrentEnemies;

        // The model from the previous visit is replaced.
        if (enemyObject != null)
        {
            Destroy(enemyObject);
        }
        enemyObject = Instantiate(enemies[0].GameplayPrefab);
        enemyObject.transform.parent = transform;
        enemyObject.transform.localPosition = Vector3.zero;
        enemyObject.transform.localEulerAngles = Vector3.zero;
        enemyObject.transform.localScale = Vector3.one;
        enemyAnimator = enemyObject.GetComponent<Animator>();

        // The name key is built as in the fight: spaces removed and lowercased.
        Transform vsCanvas = transform.parent.Find("VSCanvas");
        vsCanvas.Find("EnemyName/Text").GetComponent<TextMeshProUGUI>().text = SaveController.Instance.GetLocalizedText(enemies[0].EnemyName.Replace(" ", "").ToLower());
        vsCanvas.Find("EnemyInfoContainer/EnemyCount/Text").GetComponent<TextMeshProUGUI>().text = data.Enemies.Length.ToString();

        ElementTypes.Elements[] elements = GetCurrentEnemyElement();
        if (elements.Length > 0)
        {
            vsCanvas.Find("EnemyInfoContainer/Weakness/Weakness").GetComponent<Image>().sprite = tileIcons[(int)elements[0]];
        }
    }

    public void DisableAnimators()
    {
        foreach (Animator anim in GetComponentsInChildren<Animator>())
        {
            anim.enabled = false;
        }
    }

    public ElementTypes.Elements[] GetCurrentEnemyElement()
    {
        return enemies[0].WeaknessElement;
    }

    /// <summary>
    /// The enemy flinches when the selected turtle's element matches its weakness.
    /// </summary>
    public IEnumerator PlayKnockBack()
    {
        enemyAnimator.SetBool("hit", true);
        yield return new WaitForSeconds(0.5f);
        enemyAnimator.SetBool("hit", false);
    }
}
