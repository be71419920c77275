// The 13 GUI screens (.gui) of master.dat, written with the engine's own writer (GuiScreen.Serialise, which
// calls GuiPanel.SerialiseAll and GuiPanelEffect.Serialise). Each holds the panels its screen's code looks up,
// of the type it casts them to, plus a Label naming each menu item, page, dialog and splash.
// No art: the panels are plain, the font and texture names get the stand-in's blank placeholders.
//
// Showing and hiding. The main menu draws its six screens every frame, and the code only shows or hides a few
// panels itself (Enabled), so the texts of a page are made visible (alpha 1) and invisible (alpha 0) by
// ColorEffects on the events the code raises when a page opens and closes. A menu item shows "[Item]" instead
// of "Item" while it has the focus. Every such effect is SWITCH (it sets its colour on the next Update), and
// an Update applies the effects in list order, so the lists below are kept in this order: opening a page,
// losing focus, gaining focus, closing a page. A focus effect is dropped when its item loses the focus again
// within the same frame (exit mode IGNORE), so the last focus event of a frame wins, and a page that closes
// stays closed whatever focus moved in that frame. Starting an effect enables its target, so the panels whose
// Enabled the code switches hold their text in a child (logo/text, page0/text, ...); the only such targets
// are help and the splashes, which the code sets itself, and the seats' names, under seats the code hides.
using System.Collections.Generic;
using System.IO;
using Belvavio.Engine.Graphics;
using Belvavio.Engine.Gui;
using Microsoft.Xna.Framework;

public static class GuiData
{
    private static readonly Vector4 Shown = new Vector4(1f, 1f, 1f, 1f);
    private static readonly Vector4 Hidden = new Vector4(1f, 1f, 1f, 0f);

    private const GuiPanel.EventType Focus = GuiPanel.EventType.FOCUS;
    private const GuiPanel.EventType LostFocus = GuiPanel.EventType.LOST_FOCUS;
    private const GuiPanel.EventType Deactivate = GuiPanel.EventType.DEACTIVATE;
    private const GuiPanel.EventType Select = GuiPanel.EventType.SELECT;

    public static List<string> WriteAll(string dir)
    {
        if (ContentLoader.Instance == null)
            new DefaultContentLoader(null, string.Empty);

        List<string> files = new List<string>();
        files.Add(Belvavio(dir));
        files.Add(Loading(dir));
        files.Add(Start(dir));
        files.Add(MainMenu(dir));
        files.Add(Options(dir));
        files.Add(SetupGame(dir));
        files.Add(Teams(dir));
        files.Add(Credits(dir));
        files.Add(Pause(dir));
        files.Add(Hud(dir));
        files.Add(ScoreBoard(dir));
        files.Add(UpSell(dir));
        files.Add(Arrow(dir));
        return files;
    }

    #region Screens

    // HB_LoadingScreen: only the root is used.
    private static string Belvavio(string dir)
    {
        Screen s = new Screen("HammerballBelvavio");
        Text(s.Root, "logo", "Belvavio");
        Text(s.Root, "loading", "Loading");
        return s.Write(dir);
    }

    // HB_FakeLoadingScreen: loading/play, shown after 3 s.
    private static string Loading(string dir)
    {
        Screen s = new Screen("HammerballLoading");
        Label loading = Text(s.Root, "loading", "Match loading");
        Text(loading, "play", "Press Start").Enabled = false;
        return s.Write(dir);
    }

    // HB_MainMenuScreen's press-Start layer: start, switched by the code.
    private static string Start(string dir)
    {
        Screen s = new Screen("HammerballStart");
        Text(Panel(s.Root, "start"), "text", "Press Start");
        return s.Write(dir);
    }

    // menu items by SelectIndex: 0 play, 1 options, 2 quit; help (trial only), logo and dialog switched by the
    // code. The page opens on the root's SELECT and closes on its DEACTIVATE; the root's SELECT also starts the
    // menu music.
    private static string MainMenu(string dir)
    {
        Screen s = new Screen("HammerballMainMenu");
        Label logo = Text(Panel(s.Root, "logo"), "text", "Hammerball", false);
        GuiPanel menu = Panel(s.Root, "menu");
        Label play = Item(s, menu, "play", "Play", 0);
        Label options = Item(s, menu, "options", "Options", 1);
        Label quit = Item(s, menu, "quit", "Quit", 2);
        Label help = Text(menu, "help", "X: buy the full game", false);
        Text(s.Root, "dialog", "Quit the game? A: yes, B: no").Enabled = false;

        s.Page(new[] { logo, play, options, quit, help }, Marks(play, options, quit),
            new[] { On(s.Root, Select) }, new[] { On(s.Root, Deactivate) });

        MusicEffect music = new MusicEffect(s.Root, s.Root, "music_menu", 0.1f);
        music.ActivationEvent = Select;
        music.DeactivateFlag = GuiPanelEffect.ExitMode.FINNISH;
        s.Other.Add(music);
        return s.Write(dir);
    }

    // options/menu: 0 how to play, 1 settings, 2 credits. options/settings: 0 volume (slider: a Sprite whose
    // width is 100 %), 1 music (on2, off2), 2 vibration (on, off). options/howtoplay: page0..2, switched by the
    // code. The root's SELECT effect on the root gates the options menu.
    private static string Options(string dir)
    {
        Screen s = new Screen("HammerballOptions");
        GuiPanel options = Panel(s.Root, "options");

        GuiPanel menu = Panel(options, "menu");
        Label menuTitle = Text(menu, "title", "Options", false);
        Label howtoplayItem = Item(s, menu, "howtoplay", "How to play", 0);
        Label settingsItem = Item(s, menu, "settings", "Settings", 1);
        Label creditsItem = Item(s, menu, "credits", "Credits", 2);

        GuiPanel settings = Panel(options, "settings");
        Label settingsTitle = Text(settings, "title", "Settings", false);
        Label volume = Item(s, settings, "volume", "Volume (left/right)", 0);
        Sprite slider = new Sprite("slider");
        Add(volume, slider);
        slider.Image = "hammerball_volume";
        Label music = Item(s, settings, "music", "Music (A: on/off)", 1);
        Label on2 = Text(music, "on2", "on", false);
        Label off2 = Text(music, "off2", "off", false);
        Label vibration = Item(s, settings, "vibration", "Vibration (A: on/off)", 2);
        Label on = Text(vibration, "on", "on", false);
        Label off = Text(vibration, "off", "off", false);
        s.Toggle(on2, off2);
        s.Toggle(on, off);

        GuiPanel howtoplay = Panel(options, "howtoplay");
        Label howtoplayTitle = Text(howtoplay, "title", "How to play (A: next page)", false);
        Label page0 = Text(Panel(howtoplay, "page0"), "text", "1/3 Left stick: run. A: pass, or tackle without the ball", false);
        GuiPanel p1 = Panel(howtoplay, "page1");
        p1.Enabled = false;
        Label page1 = Text(p1, "text", "2/3 B: shoot, or smash without the ball; hold B to charge", false);
        GuiPanel p2 = Panel(howtoplay, "page2");
        p2.Enabled = false;
        Label page2 = Text(p2, "text", "3/3 X: pull. Y: push. LB/RB: switch player. Start: pause", false);

        s.Other.Add(Hold(s.Root, s.Root));
        s.Page(new[] { menuTitle, howtoplayItem, settingsItem, creditsItem }, Marks(howtoplayItem, settingsItem, creditsItem),
            new[] { On(menu, Focus) }, new[] { On(menu, Deactivate), On(s.Root, Deactivate) });
        // Every options choice first focuses vibration's on or off, so the settings' texts also close when
        // how to play opens.
        List<Label> settingsHidden = new List<Label>(Marks(volume, music, vibration));
        settingsHidden.AddRange(new[] { on2, off2, on, off });
        s.Page(new[] { settingsTitle, volume, music, vibration }, settingsHidden.ToArray(),
            new[] { On(settings, Select) }, new[] { On(settings, Deactivate), On(s.Root, Deactivate), On(howtoplay, Select) });
        s.Page(new[] { howtoplayTitle, page0, page1, page2 }, new Label[0],
            new[] { On(howtoplay, Select) }, new[] { On(howtoplay, Deactivate), On(s.Root, Deactivate) });
        return s.Write(dir);
    }

    // setup/menu rows time, score, teamsizes, each with a ValueBox "value" holding unavailable, left and right.
    // Left/right steps a value by one within its range; the trial takes only 5 min, 3 goals and team size 0.
    private static string SetupGame(string dir)
    {
        Screen s = new Screen("HammerballSetupGame");
        GuiPanel setup = Panel(s.Root, "setup");
        Label title = Text(setup, "title", "Game setup (left/right: change, A: go on)", false);
        GuiPanel menu = Panel(setup, "menu");
        List<Label> shown = new List<Label> { title };
        Row(s, menu, "time", "Time limit (minutes)", 0, 0, 10, 5, new[] { "no limit" }, shown);
        Row(s, menu, "score", "Score limit", 1, 0, 10, 3, new[] { "no limit" }, shown);
        Row(s, menu, "teamsizes", "Team size", 2, 0, 1, 0, new[] { "2 v 2", "3 v 3" }, shown);

        s.Other.Add(Hold(s.Root, s.Root));
        s.Page(shown.ToArray(), Marks(menu.GetChild("time"), menu.GetChild("score"), menu.GetChild("teamsizes")),
            new[] { On(s.Root, Select) }, new[] { On(s.Root, Deactivate) });
        return s.Write(dir);
    }

    // sides: unassigned, blue and red, each with PLAYER_ONE..FOUR/name; the Enabled flags of the PLAYER_ panels
    // are the seating, all unassigned at first. teams: blue and red, each with a portrait Sprite (a cell of a
    // 4 by 3 atlas of 128 px) and a label.
    private static string Teams(string dir)
    {
        Screen s = new Screen("HammerballTeams");
        GuiPanel sides = Panel(s.Root, "sides");
        List<Label> sideTexts = new List<Label>();
        sideTexts.Add(Text(sides, "title", "Choose sides (left/right, A: confirm)", false));
        foreach (string side in new[] { "unassigned", "blue", "red" })
        {
            Label column = Text(sides, side, side == "unassigned" ? "Unassigned" : side == "blue" ? "Blue" : "Red", false);
            sideTexts.Add(column);
            foreach (string seat in new[] { "PLAYER_ONE", "PLAYER_TWO", "PLAYER_THREE", "PLAYER_FOUR" })
            {
                GuiPanel player = Panel(column, seat);
                player.Enabled = side == "unassigned";
                sideTexts.Add(Text(player, "name", "", false));
            }
        }

        GuiPanel teams = Panel(s.Root, "teams");
        List<Label> teamTexts = new List<Label>();
        teamTexts.Add(Text(teams, "title", "Choose outfits (left/right, A: play)", false));
        foreach (string team in new[] { "blue", "red" })
        {
            Label side = Text(teams, team, team == "blue" ? "Blue team" : "Red team", false);
            Sprite portrait = new Sprite("portrait");
            Add(side, portrait);
            portrait.Image = "hammerball_portraits";
            portrait.ImageRect = new Rectangle(0, 0, 128, 128);
            teamTexts.Add(side);
            teamTexts.Add(Text(side, "label", "Ants", false));
        }

        s.Other.Add(Hold(s.Root, sides));
        s.Page(sideTexts.ToArray(), new Label[0], new[] { On(s.Root, Select) }, new[] { On(sides, Deactivate) });
        s.Page(teamTexts.ToArray(), new Label[0], new[] { On(teams, Select) }, new[] { On(teams, Deactivate) });
        return s.Write(dir);
    }

    // selector: the credits' MenuController panel (Back only).
    private static string Credits(string dir)
    {
        Screen s = new Screen("HammerballCredits");
        GuiPanel selector = Panel(s.Root, "selector");
        Label title = Text(selector, "title", "Credits (B: back)", false);
        Label text = Text(selector, "text", "Hammerball, made by Belvavio", false);
        s.Page(new[] { title, text }, new Label[0], new[] { On(s.Root, Select) }, new[] { On(s.Root, Deactivate) });
        return s.Write(dir);
    }

    // HB_Rules: pause (0 resume, 1 controls, 2 quit) and hammerball_controls, both shown by the code.
    private static string Pause(string dir)
    {
        Screen s = new Screen("HammerballPause");
        Label pause = Text(s.Root, "pause", "Paused");
        pause.Enabled = false;
        Item(s, pause, "resume", "Resume", 0, true);
        Item(s, pause, "controls", "Controls", 1, true);
        Item(s, pause, "quit", "Quit match", 2, true);
        Text(s.Root, "hammerball_controls",
            "Controls: stick run, A pass/tackle, B shoot/smash, X pull, Y push, LB/RB switch (B: back)").Enabled = false;
        return s.Write(dir);
    }

    // HB_GUI: hud/{blue,red}/{score,shade}, hud/time and hud/shade are Labels; Splashes/<splash> are shown by the
    // code and fade out. The countdown's fade is the match's start countdown (it ends when the effects are done).
    private static string Hud(string dir)
    {
        Screen s = new Screen("HammerballHud");
        Label countdown = Text(s.Root, "countdown", "Get ready", false);
        s.Other.Add(Fade(s.Root, countdown, 3f));

        GuiPanel hud = Panel(s.Root, "hud");
        foreach (string team in new[] { "blue", "red" })
        {
            Label side = Text(hud, team, team == "blue" ? "Blue" : "Red");
            Text(side, "score", "0");
            Shade(Text(side, "shade", "0"));
        }
        Text(hud, "time", "0 : 0");
        Shade(Text(hud, "shade", "0 : 0"));

        GuiPanel splashes = Panel(s.Root, "Splashes");
        string[,] splash = new string[,]
        {
            { "save", "Save!" }, { "out", "Out!" }, { "coopballkill", "Co-op ball kill!" },
            { "suicidesave", "Suicide save!" }, { "ballkill", "Ball kill!" }, { "alleyoop", "Alley-oop!" },
            { "curveball", "Curve ball!" }, { "score", "Goal!" }, { "own_goal", "Own goal!" }
        };
        for (int i = 0; i < splash.GetLength(0); i++)
        {
            Label l = Text(splashes, splash[i, 0], splash[i, 1], false);
            l.Enabled = false;
            s.Other.Add(Fade(l, l, 1.5f));
        }
        return s.Write(dir);
    }

    // HB_StatisticsScreen: winner/Name, scoreboard/{blue,red}/{row0..2}/{goals,kills,name,style} and
    // .../sum/{kills,goals}, all Labels. The scoreboard's SELECT effect gates the input.
    private static string ScoreBoard(string dir)
    {
        Screen s = new Screen("HammerballScoreBoard");
        Label winner = Text(s.Root, "winner", "Winner:");
        Text(winner, "Name", "");
        GuiPanel scoreboard = Panel(s.Root, "scoreboard");
        Text(scoreboard, "title", "Results: name, goals, kills (B: menu, Start: rematch)");
        foreach (string team in new[] { "blue", "red" })
        {
            Label side = Text(scoreboard, team, team == "blue" ? "Blue" : "Red");
            for (int row = 0; row < 3; row++)
            {
                GuiPanel r = Panel(side, "row" + row);
                Text(r, "name", "");
                Text(r, "goals", "");
                Text(r, "kills", "");
                Text(r, "style", "");
            }
            Label sum = Text(side, "sum", "Total");
            Text(sum, "goals", "0");
            Text(sum, "kills", "0");
        }
        s.Other.Add(Hold(s.Root, scoreboard));
        return s.Write(dir);
    }

    // HB_UpSellScreen: Panel.
    private static string UpSell(string dir)
    {
        Screen s = new Screen("HammerballUpSell");
        Text(s.Root, "Panel", "Full game only (X: buy, Back: menu)");
        return s.Write(dir);
    }

    // HB_Ball and HB_Player: Panel/hammerball_arrow (a Sprite) and Panel/name (a Label, the player's name).
    private static string Arrow(string dir)
    {
        Screen s = new Screen("HammerballArrow");
        GuiPanel panel = Panel(s.Root, "Panel");
        Sprite arrow = new Sprite("hammerball_arrow");
        Add(panel, arrow);
        arrow.Image = "hammerball_arrow";
        Text(panel, "name", "");
        return s.Write(dir);
    }

    #endregion

    #region Panels

    private static GuiPanel Panel(GuiPanel parent, string name)
    {
        GuiPanel p = new GuiPanel(name);
        parent.AddChild(p, false);
        return p;
    }

    private static Label Text(GuiPanel parent, string name, string text, bool shown = true)
    {
        Label l = new Label(name);
        Add(parent, l);
        l.Text = text;
        l.ImageColor = shown ? Shown : Hidden;
        return l;
    }

    /// <summary>
    /// Children of a plain panel are stacked down the screen; children of a text sit beside it.
    /// </summary>
    private static void Add(GuiPanel parent, GuiPanel child)
    {
        int index = parent.NumChildren;
        parent.AddChild(child, false);
        child.Position = parent is Label ? new Vector2(1.3f, 1.2f * index) : new Vector2(0.1f, 0.1f + 0.06f * index);
    }

    /// <summary>
    /// A menu item: its text, and first among its children the text shown instead while it has the focus.
    /// </summary>
    private static Label Item(Screen s, GuiPanel menu, string name, string text, int selectIndex, bool shown = false)
    {
        Label item = Text(menu, name, text, shown);
        item.SelectIndex = selectIndex;
        Label mark = Text(item, "focus", "[" + text + "]", false);
        mark.Position = Vector2.Zero;
        s.Lost.Add(Switch(item, LostFocus, item, Shown, GuiPanelEffect.ExitMode.FINNISH));
        s.Lost.Add(Switch(item, LostFocus, mark, Hidden, GuiPanelEffect.ExitMode.FINNISH));
        s.Focused.Add(Switch(item, Focus, item, Hidden, GuiPanelEffect.ExitMode.IGNORE));
        s.Focused.Add(Switch(item, Focus, mark, Shown, GuiPanelEffect.ExitMode.IGNORE));
        return item;
    }

    private static Label[] Marks(params GuiPanel[] items)
    {
        Label[] marks = new Label[items.Length];
        for (int i = 0; i < items.Length; i++)
            marks[i] = (Label)items[i].GetChild("focus");
        return marks;
    }

    private static void Row(Screen s, GuiPanel menu, string name, string text, int selectIndex,
        int min, int max, int value, string[] names, List<Label> shown)
    {
        Label row = Item(s, menu, name, text, selectIndex);
        ValueBox box = new ValueBox();
        box.Name = "value";
        Add(row, box);
        box.ImageColor = Hidden;
        box.MinValue = min;
        box.MaxValue = max;
        box.StepValue = 1;
        box.TextValue = new List<string>(names);
        box.Value = value;
        GuiPanel unavailable = Panel(box, "unavailable");
        unavailable.Enabled = false;
        Label note = Text(unavailable, "text", "(not in the trial)", false);
        Panel(box, "left");
        Panel(box, "right");
        shown.Add(row);
        shown.Add(box);
        shown.Add(note);
    }

    // A drop shadow that draws nothing: it repeats its text.
    private static void Shade(Label l)
    {
        l.ImageColor = Vector4.Zero;
    }

    #endregion

    #region Effects

    private struct Trigger
    {
        public GuiPanel Panel;
        public GuiPanel.EventType Event;
    }

    private static Trigger On(GuiPanel panel, GuiPanel.EventType e)
    {
        return new Trigger { Panel = panel, Event = e };
    }

    private static ColorEffect Switch(GuiPanel activator, GuiPanel.EventType e, Label target, Vector4 color, GuiPanelEffect.ExitMode exit)
    {
        // SWITCH applies t = 0 once, i.e. the start colour.
        ColorEffect c = new ColorEffect(activator, target, GuiPanelEffect.Mode.SWITCH, color, color, 0.1f);
        c.ActivationEvent = e;
        c.DeactivateFlag = exit;
        return c;
    }

    private static ColorEffect Fade(GuiPanel activator, Label target, float time)
    {
        ColorEffect c = new ColorEffect(activator, target, GuiPanelEffect.Mode.ONCE, Shown, Hidden, time);
        c.ActivationEvent = Select;
        c.DeactivateFlag = GuiPanelEffect.ExitMode.FINNISH;
        return c;
    }

    /// <summary>
    /// The effect the code waits on before it takes a choice: a quarter second that changes nothing.
    /// </summary>
    private static RotatePanelEffect Hold(GuiPanel activator, GuiPanel target)
    {
        RotatePanelEffect r = new RotatePanelEffect(activator, target, GuiPanelEffect.Mode.ONCE, 0f, 0f, 0.25f);
        r.ActivationEvent = Select;
        r.DeactivateFlag = GuiPanelEffect.ExitMode.FINNISH;
        return r;
    }

    /// <summary>
    /// One screen's panel tree and its effects, in the order they are written (see the top).
    /// </summary>
    private class Screen
    {
        public readonly GuiScreen Gui;
        public readonly GuiPanel Root = new GuiPanel("root");
        public readonly List<GuiPanelEffect> Other = new List<GuiPanelEffect>();
        public readonly List<GuiPanelEffect> Open = new List<GuiPanelEffect>();
        public readonly List<GuiPanelEffect> Lost = new List<GuiPanelEffect>();
        public readonly List<GuiPanelEffect> Focused = new List<GuiPanelEffect>();
        public readonly List<GuiPanelEffect> Close = new List<GuiPanelEffect>();
        private readonly string name;

        public Screen(string name)
        {
            this.name = name;
            Gui = new GuiScreen(name);
            Gui.SetRoot(Root);
        }

        /// <summary>
        /// Texts that open and close together; hiddenToo only close with them (focus marks, states).
        /// </summary>
        public void Page(Label[] texts, Label[] hiddenToo, Trigger[] open, Trigger[] close)
        {
            foreach (Trigger t in open)
            {
                foreach (Label l in texts)
                    Open.Add(Switch(t.Panel, t.Event, l, Shown, GuiPanelEffect.ExitMode.FINNISH));
            }
            foreach (Trigger t in close)
            {
                foreach (Label l in texts)
                    Close.Add(Switch(t.Panel, t.Event, l, Hidden, GuiPanelEffect.ExitMode.FINNISH));
                foreach (Label l in hiddenToo)
                    Close.Add(Switch(t.Panel, t.Event, l, Hidden, GuiPanelEffect.ExitMode.FINNISH));
            }
        }

        /// <summary>
        /// An on/off pair: the code focuses the one that holds.
        /// </summary>
        public void Toggle(Label on, Label off)
        {
            Focused.Add(Switch(on, Focus, on, Shown, GuiPanelEffect.ExitMode.FINNISH));
            Focused.Add(Switch(on, Focus, off, Hidden, GuiPanelEffect.ExitMode.FINNISH));
            Focused.Add(Switch(off, Focus, off, Shown, GuiPanelEffect.ExitMode.FINNISH));
            Focused.Add(Switch(off, Focus, on, Hidden, GuiPanelEffect.ExitMode.FINNISH));
        }

        public string Write(string dir)
        {
            foreach (List<GuiPanelEffect> list in new[] { Other, Open, Lost, Focused, Close })
            {
                foreach (GuiPanelEffect e in list)
                    Gui.AddEffect(e);
            }
            string path = Path.Combine(dir, name + ".gui");
            Gui.Serialise(path);
            return path;
        }
    }

    #endregion
}
