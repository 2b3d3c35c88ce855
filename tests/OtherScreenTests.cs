/*
 * Drives the game through World's text commands (wait, click, set, call, add, press, input) and
 * checks scene objects, component fields, the captured log and the server's data file. The tests
 * cover the fruit mini game, the shop's selection, picture and order form, press feedback on
 * buttons, equipping and swapping inventory items, and a camera viewport bound to two corner
 * transforms. Each test opens its own World in a using block, so the server and data folder are
 * torn down when it ends.
 */
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>Mini game, shop, press feedback, inventory examples and viewport.</summary>
public class OtherScreenTests
{
    const string Shop = "MainScene/panelShop";
    /// <summary>
    /// Item n of the shop sits under grid page n / 5, so Items + "1/Item_6" addresses the seventh
    /// item on the second grid.
    /// </summary>
    const string Items = Shop + "/_main/_page(Clone)/_itemgrid_";
    const string Fruits = "MiniGameScene/panelGame";

    /// <summary>
    /// Escaping makes characters such as ':' or '.' in part match literally, and the result is the
    /// number of non-overlapping hits.
    /// </summary>
    static int Count(string text, string part)
    {
        return Regex.Matches(text, Regex.Escape(part)).Count;
    }

    [Fact]
    public void MiniGameSpawnsScoresLosesHeartsPausesAndGoesMain()
    {
        using (World world = new World("MiniGameScene"))
        {
            world.Run("wait 4");
            MiniGameScene scene = world.Get<MiniGameScene>("MiniGameScene");
            Transform game = GameObject.Find(Fruits).transform;
            Assert.Equal(5, game.childCount);
            // Clicking the fruit must push it upward: its y is read now and compared after the 1.1
            // second wait.
            Transform fruit = game.GetChild(1);
            float y = fruit.localPosition.y;
            world.Run("click " + Fruits + "/#0", "wait 1.1");
            Assert.True(fruit.localPosition.y > y);
            // A single hit scores 100.
            Assert.Equal("100", world.Get<UILabel>("MiniGameScene/panelUI/lblScore").text);
            // Putting a fruit at y 399.99 counts as a miss, which drops the hearts from five to
            // four and hides the fill of the fifth heart image.
            world.Run("set " + Fruits + "/#0 Transform.localPosition 0,399.99,0", "wait 0.1");
            Assert.Equal(4, scene.heart);
            Assert.False(GameObject.Find("MiniGameScene/panelUI/imgHeart5/imgFillHeart").activeSelf);
            // Pause freezes game time with timeScale 0, and resume sets it back to 1.
            world.Run("call btnPause_Click");
            Assert.Equal(0f, Time.timeScale);
            world.Run("call btnResume_Click");
            Assert.Equal(1f, Time.timeScale);
            world.Run("call btnGoMain_Click", "wait 3");
            Assert.Equal("MainScene", SceneManager.Instance.currentSceneName);
        }
    }

    [Fact]
    public void MiniGameKeepsFiveFruitsStopsAtNoHeartAndRetryResets()
    {
        using (World world = new World("MiniGameScene"))
        {
            MiniGameScene scene = world.Get<MiniGameScene>("MiniGameScene");
            Transform game = GameObject.Find(Fruits).transform;
            // Sampling every half second for four seconds checks that neither the fruit counter
            // nor the panel's child count ever goes over five.
            for (int i = 0; i < 8; i++)
            {
                world.Run("wait 0.5");
                Assert.True(scene.fruitCount <= 5 && game.childCount <= 5);
            }
            // With one heart left, a single miss ends the game: hearts reach 0 and the game over
            // panel shows.
            world.Run("set MiniGameScene MiniGameScene.heart 1", "set " + Fruits + "/#0 Transform.localPosition 0,399.99,0", "wait 0.1");
            Assert.Equal(0, scene.heart);
            Assert.True(GameObject.Find("MiniGameScene/panelGameOver").activeSelf);
            world.Run("wait 1.1");
            // The child count after 1.1 seconds must stay the same through five more seconds,
            // which shows that no fruit spawns once the game is over.
            int left = game.childCount;
            world.Run("wait 5");
            Assert.Equal(left, game.childCount);
            // Reading the log here discards earlier output, so the next read holds only what retry
            // printed.
            world.Log();
            world.Run("call btnRetry_Click");
            // Retry logs one "boom" per fruit still on the field, so the count equals the children
            // left. It also restores five hearts, a score of 0 and the fifth heart, and hides the
            // game over panel.
            Assert.Equal(left, Count(world.Log(), "track 0: boom"));
            Assert.Equal(5, scene.heart);
            Assert.Equal("0", world.Get<UILabel>("MiniGameScene/panelUI/lblScore").text);
            Assert.True(GameObject.Find("MiniGameScene/panelUI/imgHeart5/imgFillHeart").activeSelf);
            Assert.False(GameObject.Find("MiniGameScene/panelGameOver").activeSelf);
            // After retry, spawning resumes and refills the panel to five fruits.
            world.Run("wait 4");
            Assert.Equal(5, game.childCount);
        }
    }

    [Fact]
    public void ShopChecksOneItemShowsItsPictureAndMailsTheOrder()
    {
        using (World world = new World("MainScene"))
        {
            world.Run("wait 1", "add " + Shop + " ShopPanel");
            ShopPanel shop = world.Get<ShopPanel>(Shop);
            Assert.Equal(5, GameObject.Find(Items + "0").transform.childCount);
            // A single page reads "1 / 1", and the first two page buttons show "back_off" with
            // their colliders off.
            Assert.Equal("1 / 1", world.Get<UILabel>(Shop + "/_main/_page(Clone)/_PageNumLabel").text);
            Assert.All(shop._btnsprite.Take(2), s => Assert.Equal("back_off", s.spriteName));
            Assert.All(shop._btncollider.Take(2), c => Assert.False(c.enabled));

            // Clicking item 3 and then item 6 must leave only item 6 checked. Range(0, 8) scans
            // items 0 to 4 on grid 0 and 5 to 7 on grid 1 through i / 5.
            world.Run("call " + Items + "0/Item_3:Click", "call " + Items + "1/Item_6:Click");
            Assert.Equal(new[] { 6 }, Enumerable.Range(0, 8).Where(i => GameObject.Find(Items + (i / 5) + "/Item_" + i + "/Checkbox").activeSelf));
            // SetCursor must place a "_objCursor" child under the chosen item.
            world.Run("call " + Shop + ":SetCursor " + Items + "1/Item_6");
            Assert.Contains(GameObject.Find(Items + "1/Item_6").transform.Cast<Transform>(), c => c.name == "_objCursor");

            // A picture uploaded to the server, as the profile upload does, then served back.
            Texture2D red = new Texture2D(3, 2);
            // Six red pixels fill the 3x2 texture. It is sent as PNG in a multipart form, and the
            // server's result_data holds the stored path.
            red.SetPixels(Enumerable.Repeat(Color.red, 6).ToArray());
            WWWForm form = new WWWForm();
            form.AddField("user_id", "shop");
            form.AddBinaryData("uploadFile", red.EncodeToPNG(), "shop", "image/png");
            string path = SimpleJSON.JSON.Parse(new WWW(DefineClass.PROJECT_URL + "/upload/profile", form).text)["result_data"].Value;
            // The detail texture in the buy popup must be the picture loaded from the full URL:
            // width 3 and a red pixel at (2, 1).
            world.Run("add " + Items + "1/Item_6/Imagebox ShopItem", "call " + Items + "1/Item_6/Imagebox:SetItemImage " + DefineClass.PROJECT_URL + "/" + path, "wait 0.1");
            world.Run("call " + Shop + ":btnOnBuyPopup");
            Texture2D shown = (Texture2D)world.Get<UITexture>(Shop + "/txDetail").mainTexture;
            Assert.Equal(3, shown.width);
            Assert.Equal(Color.red, shown.GetPixel(2, 1));

            // Buying with all three fields filled must store exactly one order, for item "Item7",
            // then close the popup and show the main panel again.
            world.Run("input " + Shop + "/ipName Jimin", "input " + Shop + "/ipEmail a@b.c", "input " + Shop + "/ipAdress \"1 Main St\"", "call " + Shop + ":BuyItem", "wait 0.1");
            Assert.Equal("Item7", (string)world.Data()["orders"].Single()["item"]);
            Assert.False(GameObject.Find(Shop + "/goBuyPopup").activeSelf);
            Assert.True(GameObject.Find(Shop + "/_main").activeSelf);
        }
    }

    [Fact]
    public void ShopFormNamesEachEmptyFieldAndSendsNothing()
    {
        using (World world = new World("MainScene"))
        {
            // The buy popup opens for item 0 with every field still empty.
            world.Run("wait 1", "add " + Shop + " ShopPanel", "call " + Shop + ":SetCursor " + Items + "0/Item_0", "call " + Shop + ":btnOnBuyPopup");
            UILabel error = world.Get<UILabel>(Shop + "/lbBuyErrorPopup");
            string[] fields = { "ipName Jimin", "ipEmail a@b.c", "ipAdress Seoul" };
            string[] messages = { "Enter your Name.", "Enter your Email.", "Enter your Adress." };
            // Each round names the first empty field in the order name, email, address, then
            // dismisses the error and fills that field. For example, round 0 shows "Enter your
            // Name.", and once the name is filled, round 1 shows the email message.
            for (int i = 0; i < 3; i++)
            {
                world.Run("call " + Shop + ":BuyItem", "wait 0.1");
                Assert.Equal(messages[i], error.text);
                Assert.True(error.gameObject.activeSelf);
                world.Run("call " + Shop + ":BuyItemErrorOff", "input " + Shop + "/" + fields[i]);
                Assert.False(error.gameObject.activeSelf);
            }
            // BuyItem is not called after the address is filled, so three refusals must leave no
            // order and no sendMail line in the log.
            Assert.Empty(world.Data()["orders"]);
            Assert.DoesNotContain("sendMail", world.Log());
            world.Run("call " + Shop + ":OffBuyPopup");
            Assert.False(GameObject.Find(Shop + "/goBuyPopup").activeSelf);
            Assert.True(GameObject.Find(Shop + "/_main").activeSelf);
        }
    }

    [Fact]
    public void PressGrowsReleaseRestoresAndClickRunsTheHandler()
    {
        using (World world = new World("MainScene"))
        {
            // SubEventTrigger gets btnGender_Click as its handler. Pressing scales the button to
            // 1.05 within 0.2 seconds, and releasing restores 1, both checked to three decimals.
            world.Run("wait 1", "add MainScene/btnBig SubEventTrigger onButtonDelegate btnGender_Click", "press MainScene/btnBig", "wait 0.2");
            Transform big = GameObject.Find("MainScene/btnBig").transform;
            Assert.Equal(1.05f, big.localScale.x, 3);
            world.Run("release MainScene/btnBig", "wait 0.2");
            Assert.Equal(1f, big.localScale.x, 3);
            // The log is cleared so that the click's handler call is counted exactly once.
            world.Log();
            world.Run("click MainScene/btnBig", "wait 0.5");
            Assert.Equal(1, Count(world.Log(), "MainScene.btnGender_Click"));
        }
    }

    [Fact]
    public void CalDayShrinksAndRunsHandlersOnceOnlyAfterAClickedTween()
    {
        using (World world = new World("MainScene"))
        {
            string day = "MainScene/lblDay/day";
            // CalDay shrinks to 0.95 on press where SubEventTrigger grows.
            world.Run("wait 1", "add " + day + " CalDay onButtonDelegate MainScene:btnGender_Click", "press " + day, "wait 0.2");
            Transform t = GameObject.Find(day).transform;
            Assert.Equal(0.95f, t.localScale.x, 3);
            // The count after this point includes the release at 164, so a release without a click
            // must not run the handler.
            world.Log();
            world.Run("release " + day, "wait 0.2");
            Assert.Equal(1f, t.localScale.x, 3);
            world.Run("press " + day, "wait 0.2", "release " + day);
            // A click right after the release does not run the handler at once; it runs exactly
            // once after the 0.5 second wait.
            Engine.Call(world.Get<UIEventTrigger>(day), "OnClick");
            Assert.Equal(0, Count(world.Log(), "btnGender_Click"));
            world.Run("wait 0.5");
            Assert.Equal(1, Count(world.Log(), "btnGender_Click"));
        }
    }

    /// <summary>
    /// Two items for one database: id 1 is a Sword for the main hand and id 2 a Helm for the head,
    /// each with an attachment path.
    /// </summary>
    const string Database = "add MainScene/db InvDatabase items \"[{'id16':1,'name':'Sword','iconName':'sword','slot':'MainHand','attachment':'MainScene/art/sword'},{'id16':2,'name':'Helm','iconName':'helm','slot':'Head','attachment':'MainScene/art/helm'}]\"";

    [Fact]
    public void EquipItemsShowsOnAttachmentPointsAndSlotsSwap()
    {
        using (World world = new World("MainScene"))
        {
            world.Run("wait 1", Database, "add MainScene/hero/hand InvAttachmentPoint slot MainHand", "add MainScene/hero/head InvAttachmentPoint slot Head");
            // ID 7 is unknown and logs an error. EquipItems then removes itself, and only the
            // sword is instantiated as "sword(Clone)" on the hand, leaving the head empty.
            world.Run("add MainScene/hero EquipItems itemIDs 1,7", "wait 0.1");
            Assert.Contains("Can't resolve the item ID of 7", world.Log());
            Assert.Empty(GameObject.Find("MainScene/hero").GetComponentsInChildren<EquipItems>(true));
            Assert.Equal("sword(Clone)", GameObject.Find("MainScene/hero/hand").transform.GetChild(0).name);
            Assert.Equal(0, GameObject.Find("MainScene/hero/head").transform.childCount);

            world.Run("add MainScene/slotHand UIEquipmentSlot equipment MainScene/hero slot MainHand", "add MainScene/bag UIStorageSlot", "wait 0.1");
            Assert.Equal("sword", world.Get<UISprite>("MainScene/slotHand/icon").spriteName);
            Assert.EndsWith(" Sword", world.Get<UILabel>("MainScene/slotHand/label").text);
            // Clicking the slot and then the bag moves the sword into the bag, empties the hand,
            // and leaves nothing dragged; the reverse clicks at 196 move it back.
            world.Run("click MainScene/slotHand", "click MainScene/bag", "wait 0.1");
            Assert.Equal("", world.Get<UISprite>("MainScene/slotHand/icon").spriteName);
            Assert.Equal(0, GameObject.Find("MainScene/hero/hand").transform.childCount);
            Assert.Equal("sword", world.Get<UISprite>("MainScene/bag/icon").spriteName);
            Assert.Null(UIItemSlot.draggedItem);
            world.Run("click MainScene/bag", "click MainScene/slotHand", "wait 0.1");
            Assert.Equal("sword", world.Get<UISprite>("MainScene/slotHand/icon").spriteName);
            Assert.Equal("", world.Get<UISprite>("MainScene/bag/icon").spriteName);
        }
    }

    [Fact]
    public void EquipRandomItemPicksFromTheFirstDatabase()
    {
        using (World world = new World("MainScene"))
        {
            // The second database, with databaseID 1, holds only Boots for the feet.
            world.Run("wait 1", Database, "add MainScene/db2 InvDatabase databaseID 1 items \"[{'id16':1,'name':'Boots','slot':'Feet'}]\"");
            world.Run("add MainScene/btnRandom EquipRandomItem equipment MainScene/hero");
            InvEquipment hero = world.Get<InvEquipment>("MainScene/hero");
            // After twenty random clicks, the hand and head slots must both be filled, and Feet
            // must stay empty because the Boots are never chosen.
            for (int i = 0; i < 20; i++)
            {
                world.Run("click MainScene/btnRandom");
            }
            Assert.Equal("Sword", hero.GetItem(InvBaseItem.Slot.MainHand).baseItem.name);
            Assert.Equal("Helm", hero.GetItem(InvBaseItem.Slot.Head).baseItem.name);
            Assert.Null(hero.GetItem(InvBaseItem.Slot.Feet));
        }
    }

    [Fact]
    public void ViewportFollowsItsCornersAndIsOffWhileTheCornerIsHidden()
    {
        using (World world = new World("MainScene"))
        {
            // The phone's screen is 1080x1920.
            world.Run("wait 1", "set MainScene/panelUsage/tl Transform.localPosition 108,1440,0", "set MainScene/br Transform.localPosition 540,480,0");
            // On the 1080x1920 screen, tl (108, 1440) gives x 0.1 and top 0.75, and br (540, 480)
            // gives right 0.5 and bottom 0.25. That makes a rect of 0.1, 0.25, 0.4 wide and 0.5
            // high. The camera stays off until btnUsage_Click shows the corner's panel.
            world.Run("add MainScene/viewCam UIViewport topLeft MainScene/panelUsage/tl bottomRight MainScene/br", "wait 0.1");
            Camera cam = world.Get<Camera>("MainScene/viewCam");
            Assert.False(cam.enabled);
            world.Run("call btnUsage_Click", "wait 1");
            Assert.True(cam.enabled);
            Assert.Equal(0.1f, cam.rect.x, 4);
            Assert.Equal(0.25f, cam.rect.y, 4);
            Assert.Equal(0.4f, cam.rect.width, 4);
            Assert.Equal(0.5f, cam.rect.height, 4);
            Assert.Equal(0.5f, cam.orthographicSize, 4);
            world.Run("call GoMainStep", "wait 1");
            Assert.False(cam.enabled);
        }
    }
}
