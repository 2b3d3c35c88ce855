using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

/// <summary>Accounts, profile, calendar and share on MainScene, with the server stand-in.</summary>
public class AccountTests
{
    /// <summary>
    /// Ok is a whole click command rather than a path, so it can be passed straight into Run to
    /// close the message box a step leaves open.
    /// </summary>
    const string Grid = "MainScene/panelUserId/Scroll View/Grid";
    const string Register = "MainScene/panelRegister/";
    const string Ok = "click \"UI Root/MessageBoxPrefab_Camera(Clone)/btnOK\"";

    /// <summary>
    /// Returns the text of the UILabel on each row of the grid, in child order, so the order the
    /// tests assert is the order the rows sit under the grid.
    /// </summary>
    static string[] Rows(string grid = Grid)
    {
        return GameObject.Find(grid).transform.Cast<Transform>().Select(t => t.GetComponent<UILabel>().text).ToArray();
    }

    /// <summary>
    /// A row counts as marked when its child at index 1 is active, so the result lists only the
    /// names whose mark is showing.
    /// </summary>
    static string[] Marked()
    {
        return GameObject.Find(Grid).transform.Cast<Transform>().Where(t => t.GetChild(1).gameObject.activeSelf).Select(t => t.GetComponent<UILabel>().text).ToArray();
    }

    /// <summary>The text of the message box on top, or null when none is shown.</summary>
    static string Message()
    {
        // LastOrDefault takes the most recently added box of that name, so when boxes stack, the
        // newest one's text is read.
        Transform box = GameObject.Find("UI Root").transform.Cast<Transform>().LastOrDefault(t => t.name == "MessageBoxPrefab_Camera(Clone)");
        return box == null ? null : box.Find("lblMessage").GetComponent<UILabel>().text;
    }

    /// <summary>
    /// Opens the account list on every call, then the register form, fills name and age, submits,
    /// waits a second for the server, and dismisses the result with Ok; gender is left as the form
    /// has it.
    /// </summary>
    static void AddAccount(World world, string name, string age)
    {
        world.Run("call btnUserId", "wait 0.5", "call btnPlusAccount", "wait 0.5", "input " + Register + "txtName " + name,
            "input " + Register + "txtAge " + age, "call btnRegisterUser_Click", "wait 1", Ok, "wait 0.1");
    }

    [Fact]
    public void LaterStartRegistersTheDeviceAndSendsItsIds()
    {
        using (World world = new World("MainScene"))
        {
            world.Run("wait 1");
            AddAccount(world, "Mina", "5");
            // Adding an account in MainScene alone does not register the device; the register
            // request only appears after the intro scene runs its next-scene step.
            Assert.DoesNotContain("/proc/register", world.Log());

            world.Restart("IntroScene");
            world.Run("wait 1", "call btnGoNextScene", "wait 3");
            Assert.Contains("[server] GET /proc/register device_id=" + GameManager.Instance.deviceId, world.Log());
            // The name Mina still being in userInfo after the restart shows the account made
            // before it survived; user_id=1 in the later request is that first account's id.
            Assert.Equal("Mina", GameManager.Instance.userInfo["user_name"].Value);
            world.Run("call btnUserId", "wait 0.5");
            Assert.Contains("deviceAccountInfo device_id=" + GameManager.Instance.deviceId + "&user_id=1&e_id=" + world.Data()["accounts"][0]["e_id"], world.Log());
        }
    }

    [Fact]
    public void AccountsAreListedSelectedDeletedAndAtMostFive()
    {
        using (World world = new World("MainScene"))
        {
            world.Run("wait 1", "call btnUserId", "wait 0.5", "call btnUserIdClose");
            // With no accounts yet, closing the empty list gives a prompt instead of closing
            // silently.
            Assert.Equal("Please create an account.", Message());
            world.Run(Ok, "wait 0.1");
            // Five accounts reach the limit, so the sixth press of btnPlusAccount is refused with
            // a message.
            foreach (string name in new[] { "Mina", "Jun", "Ara", "Bo", "Chan" })
            {
                AddAccount(world, name, "5");
            }
            world.Run("call btnPlusAccount");
            Assert.Equal("You can't add any more accounts.", Message());
            // "#4" is the fifth row, Chan, which was the fifth account made, so its user_id is
            // "5".
            world.Run(Ok, "call UserId_Click \"" + Grid + "/#4\"", "wait 0.5");
            Assert.Equal("Chan", PlayerPrefs.GetString("account"));
            Assert.Equal("5", GameManager.Instance.user_id);

            // Opened again, only the saved account is marked; deleting another row keeps it.
            world.Run("call btnUserIdClose", "call btnUserId", "wait 0.5");
            Assert.Equal(new[] { "Chan" }, Marked());
            // "#3" is Bo here; after Bo is gone Chan moves up to index 3, so the same path deletes
            // Chan on the next step.
            world.Run("call UserId_btnDelete \"" + Grid + "/#3/btnDelete\"", "wait 0.5", Ok);
            Assert.Equal(new[] { "Chan" }, Marked());
            Assert.Equal("5", GameManager.Instance.user_id);

            // The selected one, whose ids the session carries, deleted: the first row takes over.
            world.Run("call UserId_btnDelete \"" + Grid + "/#3/btnDelete\"", "wait 0.5");
            Assert.Equal("The account has been deleted.", Message());
            // Five rows minus Bo and Chan leave Mina, Jun and Ara in their original order.
            Assert.Equal(new[] { "Mina", "Jun", "Ara" }, Rows());
            Assert.Equal(new[] { "Mina" }, Marked());
            Assert.Equal("Mina", GameManager.Instance.userInfo["user_name"].Value);
            Assert.DoesNotContain(world.Data()["accounts"], a => (string)a["user_name"] == "Chan");
            // The list opened many times: the deleted name can be taken again.
            world.Run(Ok);
            // Chan is registered again with a new age, and the name is accepted because the
            // deleted account left the server data.
            AddAccount(world, "Chan", "6");
            Assert.Equal(new[] { "Mina", "Jun", "Ara", "Chan" }, Rows());
            world.Run("call btnUserIdClose", "wait 0.1");
            Assert.False(GameObject.Find("MainScene/panelUserId").activeSelf);

            // Index 2 is Ara; the name is changed only on the server, so after the restart the
            // list shows Arin, read from the server.
            world.Seed(d => d["accounts"][2]["user_name"] = "Arin");
            world.Restart("MainScene");
            world.Run("wait 1", "call btnUserId", "wait 0.5");
            Assert.Equal(new[] { "Mina", "Jun", "Arin", "Chan" }, Rows());
        }
    }

    [Fact]
    public void ProfileIsResizedUploadedAndSavedOnTheServer()
    {
        using (World world = new World("MainScene"))
        {
            string png = Path.Combine(world.Dir, "pick.png");
            // A 300 by 200 picture is written for "pick" to return, so the resize to 128 wide is
            // visible in both the form and the upload.
            File.WriteAllBytes(png, new Texture2D(300, 200).EncodeToPNG());
            world.Run("wait 1", "call btnUserId", "wait 0.5", "call btnPlusAccount", "wait 0.5", "input " + Register + "txtName Mina",
                "input " + Register + "txtAge 5", "call btnGender_Click", "pick " + png, "call btnChangeProfile_Click", "wait 0.5");
            // One press of the gender button shows "girl", and that account is stored with gender
            // 0.
            Assert.Equal("girl", world.Get<UISprite>(Register + "lblGender/imgGender").spriteName);
            Assert.Equal(128, world.Get<UITexture>(Register + "imgProfile/texture").mainTexture.width);
            world.Run("call btnRegisterUser_Click", "wait 1");
            Assert.Equal("Registered!", Message());

            JToken account = world.Data()["accounts"][0];
            Assert.Equal("Mina/5/0", account["user_name"] + "/" + account["age"] + "/" + account["gender"]);
            Texture2D uploaded = new Texture2D(2, 2);
            // The file named by profile_url is read from the server folder under world.Dir and
            // decoded to check its size as stored, 128 by 128.
            uploaded.LoadImage(File.ReadAllBytes(Path.Combine(world.Dir, "server", (string)account["profile_url"])));
            Assert.Equal(128, uploaded.width);
            Assert.Equal(128, uploaded.height);
            Assert.Equal(new[] { "Mina" }, Rows());
            Assert.Equal("Mina", PlayerPrefs.GetString("account"));
            Assert.Equal("1", GameManager.Instance.user_id);

            // A picture picked and the form closed: the next account gets none.
            world.Run(Ok, "call btnUserId", "wait 0.5", "call btnPlusAccount", "wait 0.5", "call btnChangeProfile_Click", "wait 0.5", "call btnClosePopup_Click");
            AddAccount(world, "Jun", "8");
            // A picture picked for a form that was then closed is not carried over: Jun is stored
            // with an empty profile_url.
            Assert.Equal("", (string)world.Data()["accounts"][1]["profile_url"]);
            world.Run("call UserId_btnModify \"" + Grid + "/#0/btnModify\"", "wait 0.5", "input " + Register + "txtName Minah",
                "input " + Register + "txtAge 6", "call btnRegisterUser_Click", "wait 0.5", Ok);
            Assert.Equal(new[] { "Minah", "Jun" }, Rows());
            world.Run("call btnRegister_Click", "wait 0.5", "input " + Register + "txtName Mia", "input " + Register + "txtAge 7", "call btnGender_Click", "call btnRegisterUser_Click", "wait 0.5", Ok);
            // Jun never pressed the gender button and is stored with 1; Mia's one press flips
            // Minah's 0 to 1, and the account count staying at two shows btnRegister_Click edited
            // the first account instead of adding one.
            Assert.Equal(new[] { "Mia/7/1", "Jun/8/1" }, world.Data()["accounts"].Select(a => a["user_name"] + "/" + a["age"] + "/" + a["gender"]));
        }
    }

    [Fact]
    public void NameAgeDuplicateAndNetChecksSendNothing()
    {
        using (World world = new World("MainScene"))
        {
            world.Run("wait 1");
            AddAccount(world, "Mina", "5");
            world.Log();
            world.Run("call btnPlusAccount", "wait 0.5", "call btnRegisterUser_Click");
            Assert.Equal("Please enter a name.", Message());
            // An explicitly empty name is refused just like a name never typed.
            world.Run(Ok, "input " + Register + "txtName \"\"", "call btnRegisterUser_Click");
            Assert.Equal("Please enter a name.", Message());
            world.Run(Ok, "input " + Register + "txtName Jun", "input " + Register + "txtAge \"\"", "call btnRegisterUser_Click");
            Assert.Equal("Please enter your age.", Message());
            // An age of 0 is refused with the same message as an empty age.
            world.Run(Ok, "input " + Register + "txtAge 0", "call btnRegisterUser_Click");
            Assert.Equal("Please enter your age.", Message());
            // Mina already exists, so this is refused as a duplicate even with a different age.
            world.Run(Ok, "input " + Register + "txtName Mina", "input " + Register + "txtAge 4", "call btnRegisterUser_Click");
            Assert.Equal("That name is already taken.", Message());
            // A second tap while the first registration runs sends nothing more.
            world.Run(Ok, "input " + Register + "txtName Jun", "call btnRegisterUser_Click", "call btnRegisterUser_Click", "wait 1", Ok);
            // Exactly one plusAccount request in the log, although the button was called twice.
            Assert.Single(world.Log().Split('\n'), l => l.Contains("[server] GET /user/plusAccount"));
            // With the network off, both opening the list and opening the form stop at the
            // connection message before any request.
            world.Run("net off", "call btnUserId");
            Assert.Equal("Please check your internet connection.", Message());
            world.Run(Ok, "call btnRegister_Click");
            Assert.Equal("Please check your internet connection.", Message());
            Assert.DoesNotContain("[server]", world.Log());
            // Only Mina and Jun were ever stored; none of the refused tries added an account.
            Assert.Equal(2, world.Data()["accounts"].Count());
        }
    }

    /// <summary>
    /// Builds a session for user 1 on the given day of month's year and month, with the date as
    /// yyyy-MM-dd, e.g. day 3 of a March gives "…-03-03".
    /// </summary>
    static JObject Session(DateTime month, int day, string time, int score)
    {
        return JObject.FromObject(new { user_id = "1", date = new DateTime(month.Year, month.Month, day).ToString("yyyy-MM-dd"), time = time, score = score });
    }

    /// <summary>
    /// Reads the sprite name of the first child of the grid cell at that index, the cell's star.
    /// </summary>
    static string Star(string grid, int index)
    {
        return GameObject.Find(grid).transform.GetChild(index).GetChild(0).GetComponent<UISprite>().spriteName;
    }

    /// <summary>
    /// Returns null when no day panel exists and an empty array when one exists with no rows; each
    /// row's text is the row label and its first three children's labels joined by spaces.
    /// </summary>
    static string[] DayRows()
    {
        Transform panel = GameObject.Find("MainScene").transform.Cast<Transform>().FirstOrDefault(t => t.name == "PanelCalDay(Clone)");
        return panel == null ? null : panel.Cast<Transform>().Select(r => r.GetComponent<UILabel>().text + " " + r.GetChild(0).GetComponent<UILabel>().text
            + " " + r.GetChild(1).GetComponent<UILabel>().text + " " + r.GetChild(2).GetComponent<UILabel>().text).ToArray();
    }

    [Fact]
    public void CalendarShowsBothMonthsWithStarsAndEachDaysSessions()
    {
        DateTime now = DateTime.Today, last = now.AddMonths(-1);
        // DayOfWeek counts Sunday as 0, so blanks is the number of empty cells before day 1. In a
        // month starting on a Wednesday, blanks is 3 and day 1 is cell 3.
        int blanks = (int)new DateTime(now.Year, now.Month, 1).DayOfWeek, lastBlanks = (int)new DateTime(last.Year, last.Month, 1).DayOfWeek;
        const string Current = "MainScene/panelCurrCalendar/", Prev = "MainScene/panelPrevCalendar/";
        using (World world = new World("MainScene"))
        {
            world.Run("wait 1");
            AddAccount(world, "Mina", "5");
            world.Seed(d => d["sessions"] = new JArray(Session(now, 1, "08:00:00", 20), Session(now, 2, "20:00:00", 55), Session(now, 2, "08:00:00", 10),
                Session(now, 3, "07:05:00", 40), Session(now, 3, "12:10:00", 30), Session(now, 3, "19:45:00", 90), Session(now, 3, "21:00:00", 5), Session(now, 4, "08:00:00", 0),
                Session(last, 1, "09:30:00", 71)));
            world.Run("call btnMainCalendar", "wait 1");

            string[] days = Rows(Current + "Grid");
            Assert.Equal(Enumerable.Repeat("", blanks).Concat(Enumerable.Range(1, DateTime.DaysInMonth(now.Year, now.Month)).Select(d => d.ToString())), days);
            Assert.Equal(CultureInfo.GetCultureInfo("en-US").DateTimeFormat.GetMonthName(now.Month), world.Get<UILabel>(Current + "lblMonth").text);
            Assert.Equal("5y Mina", world.Get<UILabel>(Current + "lblName").text);
            // These follow the seeded data. The first number rises with the day's best score: 20
            // gives 1, 55 gives 2, 90 and last month's 71 give 3. The second rises with the
            // session count: 1 session gives 1star, 2 give 2star, and day 3's 4 sessions give
            // 3star.
            Assert.Equal(new[] { "1_1star", "2_2star", "3_3star" }, new[] { Star(Current + "Grid", blanks), Star(Current + "Grid", blanks + 1), Star(Current + "Grid", blanks + 2) });
            Assert.Equal("3_1star", Star(Prev + "Grid", lastBlanks));
            // Only days with a score above 0 show their star.
            Assert.Equal(new[] { true, true, true, false, false }, Enumerable.Range(blanks, 5).Select(i => GameObject.Find(Current + "Grid").transform.GetChild(i).GetChild(0).gameObject.activeSelf));

            // The tween shows the previous month, which flips isCurrentCalendar to false and the
            // Left button's sprite to back_off; btnPrevCalanderTween below turns both back.
            world.Run("call btnCalanderTween");
            Assert.False(GameManager.Instance.isCurrentCalendar);
            Assert.Equal("back_off", world.Get<UISprite>("MainScene/panelCalendar/Left").spriteName);
            // "#0" is the first child of last month's day-1 cell, whose click opens the day panel.
            world.Run("click " + Prev + "Grid/#" + lastBlanks + "/#0", "wait 0.5");
            Assert.Equal(new[] { last.Year + "." + last.Month + ".1 09:30 Score 71" }, DayRows());
            world.Run("call btnCalDayClose", "wait 0.1");
            Assert.Null(DayRows());

            world.Run("call btnPrevCalanderTween");
            Assert.True(GameManager.Instance.isCurrentCalendar);
            Assert.Equal("back", world.Get<UISprite>("MainScene/panelCalendar/Left").spriteName);
            world.Run("click " + Current + "Grid/#" + (blanks + 2) + "/#0", "wait 0.5");
            string date = now.Year + "." + now.Month + ".3 ";
            // Only three rows are expected for day 3, in time order; the seeded 21:00 session with
            // score 5 is not among them.
            Assert.Equal(new[] { date + "07:05 Score 40", date + "12:10 Score 30", date + "19:45 Score 90" }, DayRows());

            // A failed request: the network error, and the panel with no rows.
            world.Run("call btnCalDayClose", "wait 0.1", "net off", "click " + Current + "Grid/#" + (blanks + 2) + "/#0", "wait 0.5");
            Assert.Equal("Network error.", Message());
            Assert.Empty(DayRows());
            // The failed request must end in the message and an empty panel, with no exception
            // written to the log.
            Assert.DoesNotContain("Exception", world.Log());
        }
    }

    [Fact]
    public void ShareSendsTodaysScoreInTheUsersLanguage()
    {
        using (World world = new World("MainScene"))
        {
            world.Run("wait 1");
            AddAccount(world, "Mina", "5");
            // Two sessions today, scoring 10 and 55; the shared text must carry 55.
            world.Seed(d => d["sessions"] = new JArray(Session(DateTime.Today, DateTime.Today.Day, "08:00:00", 10), Session(DateTime.Today, DateTime.Today.Day, "20:00:00", 55)));
            world.Run("call btnShare_Click", "wait 0.5");
            Assert.Contains("share: the Mina score of 55points is reached", world.Log());
            // Setting lang to "kr" makes the next share use the Korean text.
            GameManager.Instance.lang = "kr";
            world.Run("call btnShare_Click", "wait 0.5");
            Assert.Contains("share: Mina님의 양치질 점수가 55점을", world.Log());
        }
    }
}
