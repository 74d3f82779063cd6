/*
 * Runs a 10 by 10 tap-to-clear block puzzle. StartGame deals the board, either at random or from
 * saved PlayerPrefs. Block1Click handles each tap in two steps: it first flood-fills and
 * highlights the same-coloured group, then, on a second tap inside that group, removes it, drops
 * blocks down, slides columns left and adds the score. Two parallel arrays share the board:
 * arrRoot holds a colour index 0 to 4, or -1 for empty, and objRoot holds the cell objects whose
 * first child is the visible block, so every move updates both. When CheckMove reports that no
 * move is left, the stage ends with a leftover bonus and leads to either game over or the next
 * stage, and score, best, stage and grid are kept in PlayerPrefs throughout.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ControllerLevelScript : MonoBehaviour
{
    /// <summary>
    /// objRoot[x][y] is the cell object taken from this object's children in order x*10+y; its
    /// child 0, when present, is the block sprite that moves between cells.
    /// </summary>
    GameObject[][] objRoot;
    /// <summary>
    /// arrRoot[x][y] holds the colour index used for sprBlock and colorStar2 (0 to 4), or -1 for an
    /// empty cell; y grows downward, so y = 9 is the bottom row that blocks fall toward.
    /// </summary>
    int[][] arrRoot;

    public GameObject block;
    public Sprite[] sprBlock;

    public Text txtBest;
    public Text txtScore;
    public Text txtStage;
    public Text txtTarget;

    public GameObject cvGameover;
    public Text txtBestOver;
    public Text txtScoreOver;

    public GameObject cvNext;
    public Text txtStageNext;
    public Text txtScoreNext;
    public Text txtTargetNext;

    public GameObject objEnd;
    public Text txtRemove;
    public Text txtBonus;
    /// <summary>
    /// The currently selected group as "x-y" strings; the first tap fills it and the second
    /// consumes it, so it carries the two-tap state between calls.
    /// </summary>
    List<string> listBoxEat = new List<string>();

    public GameObject objSounds;
    public GameObject[] prefSoundCombo;
    public GameObject prefSoundEat;

    [HideInInspector]
    public static bool isPause;
    /// <summary>
    /// Set true for the whole run of Block1Click and cleared again at its end.
    /// </summary>
    public static bool isWait = false;
    public static int bestC;
    /// <summary>
    /// TargetC is the score needed for this stage, derived from StageC in StartGame.
    /// </summary>
    int scoreC, StageC, TargetC;
    public GameObject objTarget;
    public Text txtObjTarget;
    public GameObject objSpecial;
    public GameObject[] prefSpecials;
    public GameObject prefStar;
    public Color[] colorStar2;
    public GameObject prefStar2;
    public GameObject txtScoreEat;
    public GameObject txtScoreE;
    /// <summary>
    /// Keeps the stage-clear banner from showing more than once per stage; StartGame resets it.
    /// </summary>
    bool isClear;

    public GameObject objStageclear;

    /// <summary>
    /// Counts StartGame calls for the whole session, since it is static and never reset here.
    /// </summary>
    public static int countAds;

    /// <summary>
    /// Reads the saved best, score and stage (stage defaults to 1) on every enable, then rebuilds
    /// the board; a saved nonzero score makes StartGame reload the saved grid instead of dealing a
    /// new one.
    /// </summary>
    private void OnEnable()
    {
        bestC = PlayerPrefs.GetInt("bestC", 0);
        scoreC = PlayerPrefs.GetInt("scoreC", 0);
        StageC = PlayerPrefs.GetInt("stageC", 1);
        isWait = false;
        isPause = false;
        ClearScene();

        objSounds.GetComponent<AudioSource>().volume = 0.5f;
    }

    void Update()
    {
        // Formats with group separators, then swaps commas for dots, so 12345 shows as "12.345"
        // where the culture's separator is a comma.
        txtScore.text = scoreC.ToString("#,##0").Replace(',', '.');
        txtBest.text = bestC.ToString("#,##0").Replace(',', '.');
    }

    /// <summary>
    /// Destroys the block in every cell before dealing a new board; on the first call objRoot is
    /// still null, so it goes straight to StartGame.
    /// </summary>
    void ClearScene()
    {
        if (objRoot != null)
        {
            for (int x = 0; x < 10; x++)
            {
                for (int y = 0; y < 10; y++)
                {
                    if (objRoot[x][y].transform.childCount > 0)
                        Destroy(objRoot[x][y].transform.GetChild(0).gameObject);
                }
            }
        }
        StartGame();
    }

    /// <summary>
    /// Zeroes score and stage both in memory and in PlayerPrefs; because scoreC is then 0,
    /// StartGame deals a fresh random grid instead of loading the saved one.
    /// </summary>
    public void ReplayGame()
    {
        scoreC = 0;
        StageC = 1;
        PlayerPrefs.SetInt("scoreC", 0);
        PlayerPrefs.SetInt("stageC", 1);
        ClearScene();
    }

    /// <summary>
    /// Sets up a stage (texts, target score and the board), then saves the board so the PlayerPrefs
    /// grid matches what is shown.
    /// </summary>
    public void StartGame()
    {
        countAds++;

        objStageclear.SetActive(false);
        isClear = false;

        // Sound effects throughout this class play only when ButtonUIScript.sound is 0.
        if (ButtonUIScript.sound == 0)
            objSounds.transform.GetChild(0).GetComponent<AudioSource>().Play();

        isWait = false;

        // Pads single-digit stages to two characters, so stage 7 shows "07".
        if (StageC >= 10)
            txtStage.text = StageC.ToString();
        else
            txtStage.text = "0" + StageC;

        // The target is 1400 per stage plus a growing extra: the loop adds 0, 200, 400 and so on,
        // each step capped at 3200. Stage 1 gives 1400, stage 2 gives 2800 + 200 = 3000, and stage
        // 3 gives 4200 + 600 = 4800; from the seventeenth step on, each step adds 3200.
        TargetC = StageC * 1400;

        int xTargetPlus = 0;
        for (int i = 0; i < StageC; i++)
        {
            TargetC += xTargetPlus;
            if (xTargetPlus < 3200)
                xTargetPlus += 200;
        }
        txtTarget.text = TargetC.ToString("#,##0").Replace(',', '.');
        txtObjTarget.text = TargetC.ToString("#,##0").Replace(',', '.');
        // Turning objTarget off and on makes its enable-time behaviour run again for the new
        // stage.
        objTarget.SetActive(false);
        objTarget.SetActive(true);

        objRoot = new GameObject[10][];
        arrRoot = new int[10][];
        // Counts 0 to 99, so cell (j, k) maps to child j*10 + k of this object; the hierarchy must
        // hold at least 100 cells in that order.
        int xCount = -1;
        // A zero score or the iscomplete flag means a new random board; otherwise the previous
        // board is restored from the per-cell "x-y" keys.
        if (scoreC == 0 || PlayerPrefs.GetInt("iscomplete") == 1)
        {
            PlayerPrefs.DeleteKey("iscomplete");
            for (int j = 0; j < 10; j++)
            {
                objRoot[j] = new GameObject[10];
                arrRoot[j] = new int[10];
                for (int k = 0; k < 10; k++)
                {
                    xCount++;
                    objRoot[j][k] = gameObject.transform.GetChild(xCount).gameObject;
                    objRoot[j][k].GetComponent<BoxCollider2D>().enabled = true;
                    // Random.Range with int arguments excludes the upper bound, so colours are 0
                    // to 4.
                    arrRoot[j][k] = Random.Range(0, 5);
                    GameObject block1 = Instantiate(block);
                    block1.GetComponent<SpriteRenderer>().sprite = sprBlock[arrRoot[j][k]];
                    block1.transform.parent = objRoot[j][k].transform;
                    // Each block starts 8.825 units above its cell in local space and eases down
                    // to the cell over 0.3 s, which gives the drop-in animation.
                    block1.transform.localPosition = new Vector3(0, 8.825f);
                    iTween.MoveTo(block1, iTween.Hash("position", objRoot[j][k].transform.position, "time", 0.3f, "easetype", iTween.EaseType.easeOutBack));
                }
            }
        }
        else
        {
            for (int x = 0; x < 10; x++)
            {
                objRoot[x] = new GameObject[10];
                arrRoot[x] = new int[10];
                for (int y = 0; y < 10; y++)
                {
                    xCount++;
                    // A missing key reads as 0, so a cell without saved data gets colour 0; a
                    // saved -1 leaves the cell empty.
                    arrRoot[x][y] = PlayerPrefs.GetInt(x + "-" + y);
                    objRoot[x][y] = gameObject.transform.GetChild(xCount).gameObject;
                    if (arrRoot[x][y] >= 0)
                    {
                        objRoot[x][y].GetComponent<BoxCollider2D>().enabled = true;
                        GameObject block1 = Instantiate(block);
                        block1.GetComponent<SpriteRenderer>().sprite = sprBlock[arrRoot[x][y]];
                        block1.transform.parent = objRoot[x][y].transform;
                        block1.transform.localPosition = new Vector3(0, 8.825f);
                        iTween.MoveTo(block1, iTween.Hash("position", objRoot[x][y].transform.position, "time", 0.3f, "easetype", iTween.EaseType.easeOutBack));
                    }
                }
            }
        }

        SaveGame();
    }

    /// <summary>
    /// Coroutine for one block tap, given the tapped cell's "x-y" name. A tap on a member of the
    /// current highlighted group of two or more removes that group; any other tap selects a new
    /// group.
    /// </summary>
    public IEnumerator Block1Click(string blockName)
    {
        isWait = true;

        // listBoxEat holds two or more entries only after a selecting tap, so a single block can
        // never be removed.
        if (listBoxEat.Count > 1 && listBoxEat.Contains(blockName))
        {
            txtScoreE.GetComponent<Animator>().SetTrigger("isHide");
            // Sorted descending and then walked from the end, the blocks are removed in ascending
            // name order, that is, column by column from x = 0.
            listBoxEat = listBoxEat.OrderByDescending(p => p).ToList();
            // Names are parsed by position: for "3-7", Remove(1) leaves "3" and Remove(0, 2)
            // leaves "7", which works only for single-digit coordinates such as this 0 to 9 grid.
            int xClick = int.Parse(blockName.Remove(1));
            int yClick = int.Parse(blockName.Remove(0, 2));

            GameObject txtScore1 = Instantiate(txtScoreEat);
            txtScore1.SetActive(true);
            // A group of n blocks scores n*n*5, so 4 blocks give 80; the popup font grows with n,
            // giving (4+4)*5 = 40 for the same group.
            txtScore1.GetComponent<Text>().text = (listBoxEat.Count * listBoxEat.Count * 5).ToString();
            // The colour is read from arrRoot here, before the loop below sets these cells to -1.
            txtScore1.GetComponent<Text>().color = colorStar2[arrRoot[xClick][yClick]];
            txtScore1.GetComponent<Text>().fontSize = (listBoxEat.Count + 4) * 5;
            txtScore1.transform.parent = objSpecial.transform;
            txtScore1.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);
            // The popup is a UI element, so the cell's world position is converted to screen
            // space; it then floats 1.5 world units upward over 1 s.
            txtScore1.transform.position = Camera.main.WorldToScreenPoint(objRoot[xClick][yClick].transform.position);
            iTween.MoveTo(txtScore1, Camera.main.WorldToScreenPoint(objRoot[xClick][yClick].transform.position + new Vector3(0, 1.5f)), 1);

            int countSound = 0;
            for (int i = listBoxEat.Count - 1; i >= 0; i--)
            {
                int x = int.Parse(listBoxEat[i].Remove(1));
                int y = int.Parse(listBoxEat[i].Remove(0, 2));
                GameObject obj = objRoot[x][y].transform.GetChild(0).gameObject;
                obj.GetComponent<Animator>().SetTrigger("isEat");
                // The block stays a child for 0.2 s so its eat animation can play; the colour for
                // the particles is read before the cell is marked empty.
                Destroy(obj, 0.2f);
                GameObject effStar = Instantiate(prefStar, objRoot[x][y].transform.position, Quaternion.identity);
                Destroy(effStar, 1);
                GameObject effStar2 = Instantiate(prefStar2, objRoot[x][y].transform.position, Quaternion.identity);
                effStar2.GetComponent<ParticleSystem>().startColor = colorStar2[arrRoot[x][y]];
                effStar2.transform.localEulerAngles = new Vector3(0, 0, 45);
                Destroy(effStar2, 5);
                arrRoot[x][y] = -1;
                if (ButtonUIScript.sound == 0)
                {
                    GameObject snEat = Instantiate(prefSoundEat);
                    snEat.transform.parent = objSounds.transform;
                    countSound++;
                }
                // Staggers removals by 0.05 s each, so a group of n takes about n*0.05 s.
                yield return new WaitForSeconds(0.05f);
            }

            // Clears the grey dimming left from the selecting tap on all remaining blocks.
            for (int x = 0; x < 10; x++)
            {
                for (int y = 0; y < 10; y++)
                {
                    if (objRoot[x][y].transform.childCount > 0)
                        objRoot[x][y].transform.GetChild(0).GetComponent<SpriteRenderer>().color = Color.white;
                }
            }

            // Groups of 4, 5, 6, 7 and more than 7 use prefSpecials and prefSoundCombo entries 0
            // to 4; smaller groups get no special text or sound. Sounds parented under objSounds
            // are appended after its existing children, so the GetChild(0) to GetChild(2) sources
            // used elsewhere keep their indexes.
            if (listBoxEat.Count == 4)
            {
                GameObject txtHint = Instantiate(prefSpecials[0]);
                txtHint.transform.parent = objSpecial.transform;
                txtHint.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 300);
                if (ButtonUIScript.sound == 0)
                {
                    GameObject snCb = Instantiate(prefSoundCombo[0]);
                    snCb.transform.parent = objSounds.transform;
                }
            }
            else if (listBoxEat.Count == 5)
            {
                GameObject txtHint = Instantiate(prefSpecials[1]);
                txtHint.transform.parent = objSpecial.transform;
                txtHint.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 300);
                if (ButtonUIScript.sound == 0)
                {
                    GameObject snCb = Instantiate(prefSoundCombo[1]);
                    snCb.transform.parent = objSounds.transform;
                }
            }
            else if (listBoxEat.Count == 6)
            {
                GameObject txtHint = Instantiate(prefSpecials[2]);
                txtHint.transform.parent = objSpecial.transform;
                txtHint.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 300);
                if (ButtonUIScript.sound == 0)
                {
                    GameObject snCb = Instantiate(prefSoundCombo[2]);
                    snCb.transform.parent = objSounds.transform;
                }
            }
            else if (listBoxEat.Count == 7)
            {
                GameObject txtHint = Instantiate(prefSpecials[3]);
                txtHint.transform.parent = objSpecial.transform;
                txtHint.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 300);
                if (ButtonUIScript.sound == 0)
                {
                    GameObject snCb = Instantiate(prefSoundCombo[3]);
                    snCb.transform.parent = objSounds.transform;
                }
            }
            else if (listBoxEat.Count > 7)
            {
                GameObject txtHint = Instantiate(prefSpecials[4]);
                txtHint.transform.parent = objSpecial.transform;
                txtHint.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 300);
                if (ButtonUIScript.sound == 0)
                {
                    GameObject snCb = Instantiate(prefSoundCombo[4]);
                    snCb.transform.parent = objSounds.transform;
                }
            }

            // Waits just past the 0.2 s delayed Destroy calls, so the emptied cells have no
            // leftover child when GetChild(0) is used on them below.
            yield return new WaitForSeconds(0.21f);

            // Gravity: scanning from the bottom row up, each empty cell takes the nearest block
            // above it in the same column, and passes repeat until one moves nothing. arrRoot and
            // the block's parent change together, so both arrays stay in step.
            bool isDown = true;
            while (isDown)
            {
                isDown = false;
                for (int y = 9; y >= 0; y--)
                {
                    for (int x = 0; x < 10; x++)
                    {
                        if (arrRoot[x][y] == -1)
                        {
                            for (int fromY = y; fromY >= 0; fromY--)
                            {
                                if (arrRoot[x][fromY] != -1)
                                {
                                    isDown = true;
                                    arrRoot[x][y] = arrRoot[x][fromY];
                                    arrRoot[x][fromY] = -1;

                                    // After reparenting, the destination's only child is the moved
                                    // block, which then eases to the cell's position.
                                    objRoot[x][fromY].transform.GetChild(0).gameObject.transform.parent = objRoot[x][y].transform;
                                    iTween.MoveTo(objRoot[x][y].transform.GetChild(0).gameObject, iTween.Hash("position", objRoot[x][y].transform.position, "time", 0.2f, "easetype", iTween.EaseType.easeOutBack));
                                    yield return new WaitForSeconds(0.01f);
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            // Left shift: after gravity, a column is empty exactly when its bottom cell (y = 9) is
            // empty, so checking row 9 finds empty columns. The next non-empty column to the right
            // is then moved into it, cell by cell at the same heights.
            bool isLeft = true;
            bool isFirstLeft = false;
            while (isLeft)
            {
                isLeft = false;
                for (int x = 0; x < 10; x++)
                {
                    if (arrRoot[x][9] == -1)
                    {
                        for (int fromX = x + 1; fromX < 10; fromX++)
                        {
                            if (arrRoot[fromX][9] != -1)
                            {
                                isLeft = true;
                                if (!isFirstLeft)
                                {
                                    isFirstLeft = true;
                                    // Only the first shift waits 0.1 s, letting the falls settle
                                    // before columns start sliding.
                                    yield return new WaitForSeconds(0.1f);
                                }
                                for (int y = 0; y < 10; y++)
                                {
                                    if (arrRoot[fromX][y] != -1)
                                    {
                                        arrRoot[x][y] = arrRoot[fromX][y];
                                        arrRoot[fromX][y] = -1;

                                        objRoot[fromX][y].transform.GetChild(0).gameObject.transform.parent = objRoot[x][y].transform;
                                        iTween.MoveTo(objRoot[x][y].transform.GetChild(0).gameObject, iTween.Hash("position", objRoot[x][y].transform.position, "time", 0.2f, "easetype", iTween.EaseType.easeOutBack));
                                    }
                                }
                                break;
                            }
                        }

                    }
                }

            }

            // The score is added only after the board has settled, using the same n*n*5 as the
            // popup.
            scoreC += listBoxEat.Count * listBoxEat.Count * 5;
            PlayerPrefs.SetInt("scoreC", scoreC);
            if (bestC < scoreC)
            {
                bestC = scoreC;
                PlayerPrefs.SetInt("bestC", bestC);
            }
            // The banner needs a score strictly above the target and shows once per stage through
            // isClear.
            if (scoreC > TargetC && !isClear)
            {
                isClear = true;
                objStageclear.SetActive(true);
                if (ButtonUIScript.sound == 0)
                    objStageclear.GetComponent<AudioSource>().enabled = true;
                else
                    objStageclear.GetComponent<AudioSource>().enabled = false;
            }
            // The selection is emptied, so the next tap starts a new group.
            listBoxEat = new List<string>();

            // CheckMove returns true when no two orthogonally adjacent blocks share a colour,
            // meaning no move is left.
            if (CheckMove())
            {
                isPause = true;
                // While this flag is set, any StartGame deals a fresh random board rather than
                // restoring the saved one; it is removed at the end of this sequence.
                PlayerPrefs.SetInt("iscomplete", 1);
                yield return new WaitForSeconds(0.5f);
                objEnd.SetActive(true);
                txtRemove.text = "Removed 100%";
                yield return new WaitForSeconds(2f);

                // Every remaining block is removed. Each block is 1% of the 100 cells, so the text
                // counts down from 100% by one per block left. The first four wait 0.5 s each and
                // later ones 0.02 s.
                int countNotEat = 0;
                float timeWait = 0.5f;
                for (int x = 0; x < 10; x++)
                {
                    for (int y = 0; y < 10; y++)
                    {
                        if (arrRoot[x][y] != -1)
                        {
                            countNotEat++;
                            if (countNotEat > 4)
                                timeWait = 0.02f;
                            objRoot[x][y].transform.GetChild(0).GetComponent<Animator>().SetTrigger("isEat");
                            Destroy(objRoot[x][y].transform.GetChild(0).gameObject, 0.3f);
                            GameObject effStar = Instantiate(prefStar, objRoot[x][y].transform.position, Quaternion.identity);
                            Destroy(effStar, 1);
                            GameObject effStar2 = Instantiate(prefStar2, objRoot[x][y].transform.position, Quaternion.identity);
                            effStar2.GetComponent<ParticleSystem>().startColor = colorStar2[arrRoot[x][y]];
                            effStar2.transform.localEulerAngles = new Vector3(0, 0, 45);
                            Destroy(effStar2, 5);
                            arrRoot[x][y] = -1;
                            txtRemove.text = "Removed " + (100 - countNotEat) + "%";
                            if (ButtonUIScript.sound == 0)
                            {
                                GameObject snEat = Instantiate(prefSoundEat);
                                snEat.transform.parent = objSounds.transform;
                            }
                            yield return new WaitForSeconds(timeWait);
                        }
                    }
                }

                // The bonus falls with the number of blocks left: 0 left gives 2000, 4 give 800, 9
                // give 50, and 10 or more give none.
                if (countNotEat < 10)
                {
                    int bonus = 0;
                    switch (countNotEat)
                    {
                        case 0:
                            bonus = 2000;
                            break;
                        case 1:
                            bonus = 1500;
                            break;
                        case 2:
                            bonus = 1300;
                            break;
                        case 3:
                            bonus = 1100;
                            break;
                        case 4:
                            bonus = 800;
                            break;
                        case 5:
                            bonus = 600;
                            break;
                        case 6:
                            bonus = 400;
                            break;
                        case 7:
                            bonus = 200;
                            break;
                        case 8:
                            bonus = 100;
                            break;
                        case 9:
                            bonus = 50;
                            break;
                    }
                    scoreC += bonus;
                    PlayerPrefs.SetInt("scoreC", scoreC);
                    txtBonus.text = bonus.ToString("#,##0").Replace(',', '.');
                    if (bestC < scoreC)
                    {
                        bestC = scoreC;
                        PlayerPrefs.SetInt("bestC", bestC);
                    }
                }
                else
                {
                    txtBonus.text = "0";
                }

                objEnd.GetComponent<Animator>().SetTrigger("isNext");

                // A score exactly equal to TargetC takes the next-stage branch. On game over the
                // saved score and stage keys are removed, so the next OnEnable starts at stage 1
                // with score 0 and a fresh board.
                if (scoreC < TargetC)
                {
                    if (ButtonUIScript.sound == 0)
                        objSounds.transform.GetChild(1).GetComponent<AudioSource>().Play();
                    txtBestOver.text = bestC.ToString("#,##0").Replace(',', '.');
                    txtScoreOver.text = scoreC.ToString("#,##0").Replace(',', '.');

                    yield return new WaitForSeconds(1.5f);
                    cvGameover.SetActive(true);
                    PlayerPrefs.DeleteKey("scoreC");
                    PlayerPrefs.DeleteKey("stageC");
                }
                else
                {
                    if (ButtonUIScript.sound == 0)
                        objSounds.transform.GetChild(2).GetComponent<AudioSource>().Play();
                    // The stage advance is saved at once; the score was already saved above.
                    StageC++;
                    PlayerPrefs.SetInt("stageC", StageC);
                    txtScoreNext.text = scoreC.ToString("#,##0").Replace(',', '.');
                    if (StageC >= 10)
                        txtStageNext.text = StageC.ToString();
                    else
                        txtStageNext.text = "0" + StageC;

                    // Recomputed for the next-stage panel, as StartGame computes it.
                    TargetC = StageC * 1400;
                    int xTargetPlus = 0;
                    for (int i = 0; i < StageC; i++)
                    {
                        TargetC += xTargetPlus;
                        if (xTargetPlus < 3200)
                            xTargetPlus += 200;
                    }
                    txtTargetNext.text = TargetC.ToString("#,##0").Replace(',', '.');

                    yield return new WaitForSeconds(2.5f);
                    cvNext.SetActive(true);
                }

                // Refills arrRoot with random colours without creating blocks; SaveGame below
                // stores this grid, and the next StartGame that takes the load branch builds
                // blocks from it.
                for (int y = 0; y < 10; y++)
                {
                    for (int x = 0; x < 10; x++)
                    {
                        arrRoot[x][y] = Random.Range(0, 5);
                    }
                }
                PlayerPrefs.DeleteKey("iscomplete");
            }

            SaveGame();
        }
        else
        {
            // Selecting tap: the group is found by a breadth-first flood fill, with listBoxCheck
            // as the queue and listBoxEat as the visited set.
            int x = int.Parse(blockName.Remove(1));
            int y = int.Parse(blockName.Remove(0, 2));

            int arrId = arrRoot[x][y];
            int countEat = 0;

            if (ButtonUIScript.sound == 0)
            {
                GameObject snEat = Instantiate(prefSoundEat);
                snEat.transform.parent = objSounds.transform;
            }

            listBoxEat = new List<string>();
            // The tapped cell starts only in the queue, not in listBoxEat, so it joins the group
            // only when a same-coloured neighbour finds it; a lone block gives countEat 0, and a
            // pair gives 2.
            List<string> listBoxCheck = new List<string>() { x + "-" + y };
            while (listBoxCheck.Count > 0)
            {
                int fromX = int.Parse(listBoxCheck[0].Remove(1));
                int fromY = int.Parse(listBoxCheck[0].Remove(0, 2));

                // Each of the four neighbours is queued once, and only if it is in range, not yet
                // visited and of the tapped colour.
                if (fromX - 1 >= 0 && !listBoxEat.Contains((fromX - 1) + "-" + fromY) && arrRoot[fromX - 1][fromY] == arrId)
                {
                    listBoxCheck.Add((fromX - 1) + "-" + fromY);
                    listBoxEat.Add((fromX - 1) + "-" + fromY);
                    countEat++;
                }
                if (fromX + 1 <= 9 && !listBoxEat.Contains((fromX + 1) + "-" + fromY) && arrRoot[fromX + 1][fromY] == arrId)
                {
                    listBoxCheck.Add((fromX + 1) + "-" + fromY);
                    listBoxEat.Add((fromX + 1) + "-" + fromY);
                    countEat++;
                }
                if (fromY - 1 >= 0 && !listBoxEat.Contains(fromX + "-" + (fromY - 1)) && arrRoot[fromX][fromY - 1] == arrId)
                {
                    listBoxCheck.Add(fromX + "-" + (fromY - 1));
                    listBoxEat.Add(fromX + "-" + (fromY - 1));
                    countEat++;
                }
                if (fromY + 1 <= 9 && !listBoxEat.Contains(fromX + "-" + (fromY + 1)) && arrRoot[fromX][fromY + 1] == arrId)
                {
                    listBoxCheck.Add(fromX + "-" + (fromY + 1));
                    listBoxEat.Add(fromX + "-" + (fromY + 1));
                    countEat++;
                }
                listBoxCheck.RemoveAt(0);
            }

            // countEat always equals listBoxEat.Count here, so a highlight needs at least two
            // blocks; the preview text shows the score the group would earn.
            if (countEat > 1)
            {
                txtScoreE.GetComponent<Text>().text = (countEat * countEat * 5).ToString();
                txtScoreE.gameObject.SetActive(true);
                for (int i = 0; i < 10; i++)
                {
                    for (int j = 0; j < 10; j++)
                    {
                        // All blocks are dimmed to 75% grey, then the group's members are set back
                        // to white to mark the selection.
                        if (objRoot[i][j].transform.childCount > 0)
                            objRoot[i][j].transform.GetChild(0).GetComponent<SpriteRenderer>().color = new Color(0.75f, 0.75f, 0.75f, 1f);
                    }
                }
                for (int i = 0; i < listBoxEat.Count; i++)
                {
                    int x1 = int.Parse(listBoxEat[i].Remove(1));
                    int y1 = int.Parse(listBoxEat[i].Remove(0, 2));
                    objRoot[x1][y1].transform.GetChild(0).GetComponent<SpriteRenderer>().color = Color.white;
                }
            }
            else
            {
                // A tap on a lone block clears any earlier highlight.
                for (int i = 0; i < 10; i++)
                {
                    for (int j = 0; j < 10; j++)
                    {
                        if (objRoot[i][j].transform.childCount > 0)
                            objRoot[i][j].transform.GetChild(0).GetComponent<SpriteRenderer>().color = Color.white;
                    }
                }
            }
            
        }

        isWait = false;
    }

    /// <summary>
    /// Writes each cell under the key "x-y" (100 keys, including -1 for empty cells); StartGame's
    /// load branch reads the same keys.
    /// </summary>
    void SaveGame()
    {
        for (int x = 0; x < 10; x++)
        {
            for (int y = 0; y < 10; y++)
            {
                PlayerPrefs.SetInt(x + "-" + y, arrRoot[x][y]);
            }
        }
    }

    /// <summary>
    /// Starts true and turns false at the first non-empty cell with an equal neighbour. The break
    /// leaves only the inner loop, but the result stays false. Empty cells are skipped as starting
    /// points, so two adjacent empty cells never count as a move.
    /// </summary>
    bool CheckMove()
    {
        bool isMove = true;
        for (int x = 0; x < 10; x++)
        {
            for (int y = 0; y < 10; y++)
            {
                if (arrRoot[x][y] != -1)
                {
                    if (x - 1 >= 0 && arrRoot[x - 1][y] == arrRoot[x][y])
                    {
                        isMove = false;
                        break;
                    }
                    if (x + 1 < 10 && arrRoot[x + 1][y] == arrRoot[x][y])
                    {
                        isMove = false;
                        break;
                    }
                    if (y - 1 >= 0 && arrRoot[x][y - 1] == arrRoot[x][y])
                    {
                        isMove = false;
                        break;
                    }
                    if (y + 1 < 10 && arrRoot[x][y + 1] == arrRoot[x][y])
                    {
                        isMove = false;
                        break;
                    }
                }
            }
        }

        return isMove;
    }
}
