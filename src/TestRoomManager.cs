/*
 * Test-room spawner: Start gathers four area prefab arrays into enemyList, and OnGUI draws arrow
 * buttons that cycle guiMenuNumber through areas 0 to 3, a combo box of the current area's
 * prefabs, a Spawn button for the selected prefab and a Clear button. Each area change calls
 * UpdateEnemyList to rebuild the labels and the combo box.
 */
using UnityEngine;
using System.Collections.Generic;

public class TestRoomManager : MonoBehaviour {

    public static TestRoomManager S;

    /// <summary>
    /// Indexed by guiMenuNumber; Start adds exactly four arrays, matching the 0 to 3 range the
    /// arrow buttons cycle through.
    /// </summary>
    public List<GameObject[]> enemyList = new List<GameObject[]>();

    public Transform enemySpawnPoint;

    private GUIContent[] enemyGUIList;
    private GUIStyle enemyListStyle;

    public GameObject[] area1EnemyList;
    public GameObject[] area2EnemyList;
    public GameObject[] area3EnemyList;
    public GameObject[] area4EnemyList;

    public int guiMenuNumber;
    private int selectedEnemyIndex;

    private ComboBox comboBoxControl = new ComboBox(0);

    void Awake()
    {
        S = this;
    }

    void Start()
    {
        enemyList.Add(area1EnemyList);
        enemyList.Add(area2EnemyList);
        enemyList.Add(area3EnemyList);
        enemyList.Add(area4EnemyList);

        UpdateEnemyList();

        //setup the GUIStyle for the ComboBox list
        enemyListStyle = new GUIStyle();
        enemyListStyle.normal.textColor = Color.white;
        // A 2x2 all-white texture is used as the hover background of the combo box entries.
        Texture2D texture = new Texture2D(2, 2);
        Color[] colors = new Color[4];
        for (int n = 0; n < colors.Length; n++)
        {
            colors[n] = Color.white;
        }
        texture.SetPixels(colors);
        texture.Apply();
        enemyListStyle.hover.background = texture;
        enemyListStyle.onHover.background = texture;
        enemyListStyle.padding.bottom = enemyListStyle.padding.left = enemyListStyle.padding.right = enemyListStyle.padding.top = 4;
    }

    private void UpdateEnemyList()
    {
        enemyGUIList = new GUIContent[enemyList[guiMenuNumber].Length];
        // Recreated on every area change so selection state from the previous area's list is not
        // carried over.
        comboBoxControl = new ComboBox(0);
        for (int i = 0; i < enemyList[guiMenuNumber].Length; i++)
        {
            if (enemyList[guiMenuNumber][i] != null)
            { 
                // Shows each name from its seventh character on, e.g. a prefab named "Enemy_Bat"
                // is listed as "Bat"; null prefab slots leave a null label.
                enemyGUIList[i] = new GUIContent(enemyList[guiMenuNumber][i].name.Substring(6));
            }
        }
    }

    void OnGUI()
    {
        GUI.Label(new Rect(Screen.width - 150, 0, 150, 20), "Area " + (guiMenuNumber + 1) + "  Enemies");


        // Left arrow: areas 1 to 3 step back by one, area 0 wraps to 3.
        if (1 <= guiMenuNumber && guiMenuNumber <= 3)
        {
            if (GUI.Button(new Rect(Screen.width - 175, 15, 50, 20), "<-"))
            {
                guiMenuNumber--;
                UpdateEnemyList();
            }
        }
        else if (guiMenuNumber == 0)
        {
            if (GUI.Button(new Rect(Screen.width - 175, 15, 50, 20), "<-"))
            {
                guiMenuNumber = 3;
                UpdateEnemyList();
            }
        }

        // Right arrow mirrors the left: areas 0 to 2 step forward, area 3 wraps to 0.
        if (0 <= guiMenuNumber && guiMenuNumber <= 2)
        {
            if (GUI.Button(new Rect(Screen.width - 75, 15, 50, 20), "->"))
            {
                guiMenuNumber++;
                UpdateEnemyList();
            }
        }
        else if (guiMenuNumber == 3)
        {
            if (GUI.Button(new Rect(Screen.width - 75, 15, 50, 20), "->"))
            {
                guiMenuNumber = 0;
                UpdateEnemyList();
            }
        }

        if (GUI.Button(new Rect(Screen.width - 200, 30, 100, 20), "Spawn"))
        {
            // Uses the index the combo box returned on the previous OnGUI call.
            Instantiate(enemyList[guiMenuNumber][selectedEnemyIndex], enemySpawnPoint.transform.position, Quaternion.identity);
        }

        if (GUI.Button(new Rect(Screen.width - 100, 30, 100, 20), "Clear"))
        {
            var enemyArray = FindObjectsOfType<Enemy>();

            for (int i = 0; i < enemyArray.Length; i++)
            {
                if (enemyArray[i] != null)
                {
                    // Each Enemy is moved to z -100 before being destroyed 0.2 seconds later.
                    enemyArray[i].transform.position = new Vector3(0,0,-100);
                    Destroy(enemyArray[i].gameObject,0.2f);
                }
            }
        }

        // The index is read first so the current item's label can be passed as the box text; List
        // then returns the possibly changed index.
        selectedEnemyIndex = comboBoxControl.GetSelectedItemIndex();
        selectedEnemyIndex = comboBoxControl.List(new Rect(Screen.width - 200, 50, 200, 20), enemyGUIList[selectedEnemyIndex].text, enemyGUIList, enemyListStyle);
    }
}
