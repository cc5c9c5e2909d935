/*
 * Draws a calendar overlay: each day cell is bound to a day number, gets visitor portraits and
 * notice markers, shows a tooltip on hover, and opens a paged detail panel when selected. Bind
 * runs once to read the schedule and notices and draw days 1 to 28 plus the final cell. SetPage
 * tears down that art and those click listeners, then redraws the grid from another starting day.
 * Inspect hides the grid, the undated row, the page controls and the final cell, and shows the
 * detail panel that Display fills. Back reverses this and records the frame so a same-frame Back
 * or keyboard toggle is swallowed. LateUpdate moves the focus outline, recovers focus, mirrors the
 * selection to the gamepad manager and polls paging input.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using SuperFantasyKingdom;
using SuperFantasyKingdom.Clickable;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Localization;
using UnityEngine.UI;
using static SuperFantasyKingdom.TooltipManager;

namespace VisitorCalendar
{
    sealed class CalendarView : MonoBehaviour
    {
        /// <summary>
        /// Inset of the black rim added to cells that have visitors or notices. The white focus rim
        /// on day cells uses 3 instead.
        /// </summary>
        const float DateEdgeInset = 4f;
        /// <summary>
        /// days maps each drawn day number to its cell's Button. DrawDay adds entries with Add, so
        /// a day may be drawn only once between the clears done by SetPage.
        /// </summary>
        Schedule schedule; readonly Dictionary<int, Button> days = new();
        /// <summary>
        /// Keeps the exact delegate attached to each button, because RemoveListener only detaches a
        /// matching delegate instance.
        /// </summary>
        readonly Dictionary<Button, UnityEngine.Events.UnityAction> inspectActions = new();
        LocalizedString boss;
        LocalizedString dayTitle;
        Transform grid; GameObject last;
        GameObject calendarPages;
        TMP_FontAsset font;
        Sprite commissionIcon;
        RectTransform details, artwork;
        Image portrait, previousGlyph, nextGlyph;
        TextMeshProUGUI heading, nameLabel, status, previousKey, nextKey;
        Button back, previous, next;
        /// <summary>
        /// inspected is the day open in the details, and index is the position within its visitors
        /// followed by its notices. consumedFrame is the frame on which Back last closed the
        /// details, and -1 means never.
        /// </summary>
        int inspected, index, consumedFrame = -1;
        List<Actors> choices;
        List<CalendarNotice> notices, inspectedNotices;
        RectTransform undated, focusOutline;
        readonly List<RectTransform> dateArt = new();
        CalendarPointer pointer;
        /// <summary>
        /// pointerMode becomes true when the pointer enters a cell and false after keyboard or
        /// gamepad actions. It decides what the focus outline follows. initialFocusPending stays
        /// set until LateUpdate manages to focus today.
        /// </summary>
        bool pointerMode, lastWasVisible, initialFocusPending;
        int openedFrame;
        /// <summary>
        /// Runs only once, because the grid != null guard ignores later calls. It caches the cell
        /// containers and titles, reads the schedule and notices, and draws every day before
        /// selecting today.
        /// </summary>
        internal void Bind(Transform cells, GameObject finalDay, LocalizedString bossTitle, LocalizedString title)
        {
            if (grid != null) return;
            grid = cells; last = finalDay; dayTitle = title; boss = bossTitle;
            schedule = Visitors.Read();
            notices = CalendarNotice.Read(schedule, PartnerCalendar.Contract,
                PartnerCalendar.Commission, Plugin.LogWarning, Plugin.Preferences);
            // The commission icon is the drop chest prefab's sprite, and it is only looked up when
            // some notice is a commission. Otherwise it stays null.
            if (notices.Exists(n => n.IsCommission) && PrefabsManager.Instance)
            {
                DropChest chest = PrefabsManager.Instance.GetDropChest();
                if (chest) commissionIcon = chest.GetComponent<SpriteRenderer>()?.sprite;
            }
            // Children 0 to 27 of the grid become days 1 to 28, and the final-day object's first
            // child becomes day 29. If the grid has fewer children, only those are bound.
            for (int d = 0; d < Mathf.Min(28, cells.childCount); d++) BindDay(d + 1, cells.GetChild(d));
            if (last.transform.childCount > 0) BindDay(29, last.transform.GetChild(0));
            // Only the first notice without a day is shown. It goes in a reminder row that takes
            // the grid's sibling index, which places it just before the grid in its parent.
            var undatedNotice = notices.Find(n => n.Day == null);
            if (undatedNotice != null)
            {
                undated = CalendarUi.Rect(grid.parent, "Undated commission", new(436, 46));
                undated.SetSiblingIndex(grid.GetSiblingIndex());
                undated.gameObject.AddComponent<LayoutElement>().preferredHeight = 46;
                RectTransform reminder = CalendarUi.Rect(undated, "Reminder", new(436, 34));
                CalendarUi.Image(reminder, CalendarUi.Panel);
                CalendarUi.Border(reminder, "Reminder frame");
                CalendarUi.AppointmentArt(CalendarUi.Rect(reminder, "Commission",
                    new(24, 24), new(-197, 0)), commissionIcon);
                TextMeshProUGUI label = CalendarUi.Label(CalendarUi.Rect(reminder, "Label",
                    new(376, 30), new(17, 0)), font, 23);
                label.text = undatedNotice.Title + "  ·  " + undatedNotice.Detail;
                label.color = CalendarUi.Gold;
            }
            SelectToday();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        void BindDay(int day, Transform cell) { DrawDay(day, cell); }
        /// <summary>
        /// Redraws the grid so child n shows day firstDay + n. It returns early when firstDay is
        /// already bound to the first cell. Otherwise it clears the hover, the outline, the date
        /// art, the listeners and the day map, then draws again.
        /// </summary>
        internal void SetPage(int firstDay, GameObject controls)
        {
            calendarPages = controls;
            if (days.TryGetValue(firstDay, out Button first) && first.transform == grid.GetChild(0))
                return;
            initialFocusPending = false; pointer = null;
            if (focusOutline != null) focusOutline.gameObject.SetActive(false);
            // Art is deactivated before Destroy so it vanishes at once, since Unity only destroys
            // the object at the end of the frame.
            foreach (RectTransform art in dateArt) { art.gameObject.SetActive(false); Destroy(art.gameObject); }
            dateArt.Clear();
            foreach (var action in inspectActions)
            { action.Key.onClick.RemoveListener(action.Value); action.Key.GetComponent<CalendarPointer>().Actionable = false; }
            inspectActions.Clear(); days.Clear();
            // The long comparison stops firstDay + n from overflowing. For example, firstDay =
            // int.MaxValue - 1 draws only two cells.
            for (int n = 0; n < Mathf.Min(28, grid.childCount) && (long)firstDay + n <= int.MaxValue; n++)
                DrawDay(firstDay + n, grid.GetChild(n));
        }
        /// <summary>
        /// Fills one cell. Cells without a Button are skipped and stay out of days. Cells with
        /// notices get a top-right marker strip. Cells with notices or visible visitors become
        /// clickable. Visitors get a bottom row of portraits.
        /// </summary>
        void DrawDay(int day, Transform cell)
        {
            var clickable = cell.GetComponent<Button>();
            if (clickable == null) return;
            days.Add(day, clickable);
            var pointer = cell.GetComponent<CalendarPointer>() ?? cell.gameObject.AddComponent<CalendarPointer>();
            pointer.View = this;
            // The font comes from the first cell that has a "Day" label. Every label built later,
            // including those in the details, uses it.
            if (font == null) font = cell.Find("Day")?.GetComponent<TextMeshProUGUI>()?.font;
            List<Actors> visitors = Plugin.Preferences.VisibleVisitors(schedule, day);
            Transform fixedImage = cell.Find("Image");
            // The built-in image is hidden on days 1 to 28. Day 29 keeps it, which the portrait
            // layout below allows for.
            if (fixedImage != null && day < 29) fixedImage.gameObject.SetActive(false);
            var cellNotices = notices.FindAll(n => n.Day == day);
            if (cellNotices.Count > 0)
            {
                // The strip is 17 units per notice, pinned 2 units inside the top-right corner.
                // Its icons are centred on it: with 3 notices the x offsets are -17, 0 and 17.
                RectTransform marker = CalendarUi.Rect(cell, "Delivery marker",
                    new Vector2(17 * cellNotices.Count, 18));
                dateArt.Add(marker);
                marker.anchorMin = marker.anchorMax = marker.pivot = Vector2.one;
                marker.anchoredPosition = new(-2, -2);
                for (int n = 0; n < cellNotices.Count; n++)
                {
                    RectTransform art = CalendarUi.Rect(marker, cellNotices[n].Title, new(16, 16),
                        new((n - (cellNotices.Count - 1) / 2f) * 17, 0));
                    bool mark = cellNotices[n].IsCommission;
                    // Commissions show the chest icon. Other notices get no sprite and the flag
                    // set.
                    CalendarUi.AppointmentArt(art, mark ? commissionIcon : null, !mark);
                }
            }
            if (cellNotices.Count > 0 || visitors.Count > 0)
            {
                pointer.Actionable = true;
                dateArt.Add(CalendarUi.ControlRim((RectTransform)cell, "Appointment edge", Color.black, DateEdgeInset));
                // Empty cells are decorative, but clicking a commission reveals
                // its detailed state as directly as clicking a visit.
                UnityEngine.Events.UnityAction action = () => Inspect(day);
                inspectActions.Add(clickable, action);
                clickable.onClick.AddListener(action);
            }
            if (visitors.Count == 0) return;
            // The final cell whose fixed image is still showing has room for only 32 units and 2
            // portraits. Other cells have 56 units and 3 portraits.
            bool finalImage = day == 29 && fixedImage && fixedImage.gameObject.activeSelf;
            int available = finalImage ? 32 : 56;
            if (finalImage && fixedImage is RectTransform wideImage)
            {
                // A 30-day final cell has no built-in lower-left art target.
                // Keep the fixed icon, but shrink and lift only when visits
                // actually compete for its width.
                wideImage.sizeDelta = new(24, 24);
                wideImage.anchoredPosition = new(-14, 17);
            }
            RectTransform row = CalendarUi.Rect(cell, "Visitor portraits", new(available, 32));
            dateArt.Add(row);
            row.anchorMin = row.anchorMax = new(.5f, 0); row.pivot = new(.5f, 0);
            // On that final cell the row is shifted 13 units left to make room for the resized
            // fixed image.
            row.anchoredPosition = new(finalImage ? -13 : 0, 3);
            int capacity = finalImage ? 2 : 3;
            int shown = Mathf.Min(visitors.Count, capacity);
            // Portraits share the width, capped at 32. With 5 visitors in a normal cell: shown =
            // 3, size = min(32, 56 / 3 = 18) = 18, and offsets -18, 0 and 18. A single visitor
            // gets size 32.
            int size = Mathf.Min(32, available / shown);
            for (int n = 0; n < shown; n++)
            {
                RectTransform art = CalendarUi.Rect(row, visitors[n].ToString(), new(size, size),
                    new((n - (shown - 1) / 2f) * size, 0));
                Sprite portrait = Visitors.Portrait(visitors[n]);
                // CellMarker decides what each slot shows. Text other than "•" is drawn as a gold
                // label in place of the portrait. Null or "•" draws the portrait sprite.
                string marker = Schedule.CellMarker(portrait != null, n, visitors.Count, capacity);
                if (marker != null && marker != "•")
                {
                    TextMeshProUGUI label = CalendarUi.Label(art, font, size);
                    label.text = marker;
                    label.color = CalendarUi.Gold;
                }
                else CalendarUi.AppointmentArt(art, portrait);
            }
        }
        /// <summary>
        /// Records the opening frame for KeyboardToggle. It also sets the pending flag, so
        /// LateUpdate keeps trying to focus today if the cell is not active yet.
        /// </summary>
        internal void SelectToday()
        {
            openedFrame = Time.frameCount;
            initialFocusPending = true;
            if (days.TryGetValue(schedule.Today, out Button today) && today.isActiveAndEnabled)
            { Plugin.Focus(today.gameObject); Hover(schedule.Today); }
        }
        internal void KeyboardToggle()
        {
            // Toggleable.Start has just made the calendar the only Calendar
            // claimant. Consuming the predecessor's previous-frame Start
            // escape would immediately close it before the first draw.
            if (openedFrame == Time.frameCount || consumedFrame == Time.frameCount
                || GamepadManager.Instance.IsGamepadInUse()) return;
            // FindAction with throwIfNotFound set to false yields null when the action is missing.
            // The ?. chain then leaves the overlay open.
            InputAction calendar = GamepadManager.Instance.GetPlayerInput()?.actions
                .FindAction(CalendarShortcut.KeyboardBackAction, false);
            if (calendar?.WasPerformedThisFrame() == true)
            {
                // Switches to navigation mode before cancelling, so the outline follows the
                // selection rather than the hovered cell.
                UseNavigation(); OverlayManager.Instance.Cancel(true);
            }
        }
        void LateUpdate()
        {
            GamepadManager pad = GamepadManager.Instance;
            GameObject selected = EventSystem.current?.currentSelectedGameObject;
            // With a gamepad or in navigation mode, the outline follows the selected object. In
            // pointer mode it follows the hovered cell, or nothing if that cell is disabled.
            GameObject target = pad.IsGamepadInUse() || !pointerMode ? selected
                : pointer && pointer.isActiveAndEnabled ? pointer.gameObject : null;
            UpdateOutline(target);
            // Focus recovery runs while the open is pending, when nothing is selected, or when the
            // selection matches Plugin.IsPreviousFocus. Open details take focus back to their Back
            // button. Otherwise today is focused once it is interactable. Either branch skips the
            // gamepad sync and paging for this frame.
            if (initialFocusPending || selected == null || Plugin.IsPreviousFocus(selected))
            {
                if (grid != null && OverlayManager.Instance.IsCalendarOpen() &&
                    days.TryGetValue(schedule.Today, out Button today))
                {
                    if (details != null && details.gameObject.activeInHierarchy)
                    { Plugin.Focus(back.gameObject); return; }
                    if (today.isActiveAndEnabled && today.IsInteractable())
                    { Plugin.Focus(today.gameObject); initialFocusPending = false; }
                    return;
                }
            }
            // Mirrors a selection inside this view to the gamepad manager, but only when it
            // differs from what that manager already holds.
            if (selected != null && selected.transform.IsChildOf(transform) && pad.GetGameObjectToSelect() != selected)
                pad.SetGameObjectToSelect(selected, true);
            UpdatePaging(pad);
        }
        internal void Pointer(CalendarPointer cell, bool enter)
        { if (enter) { pointer = cell; UsePointer(); } else if (pointer == cell) pointer = null; }
        internal void UsePointer() { pointerMode = true; }
        internal void UseNavigation() { pointerMode = false; }
        /// <summary>
        /// Shows one shared white rim on the target, but only for an active, interactable,
        /// actionable CalendarPointer that belongs to this view. Anything else hides the rim.
        /// </summary>
        void UpdateOutline(GameObject target)
        {
            if (target && target.activeInHierarchy && target.TryGetComponent(out CalendarPointer cell)
                && cell.View == this && cell.Actionable
                && target.TryGetComponent(out Button button) && button.IsInteractable())
            {
                var art = (RectTransform)target.transform;
                bool day = art.parent != details;
                // Children of the details panel are its footer buttons, which get a rim 1 unit
                // outside their edge. Day cells get one 3 units inside.
                float inset = day ? 3f : -1f;
                if (focusOutline == null)
                    focusOutline = CalendarUi.ControlRim(art, "Appointment focus", Color.white, inset);
                else if (focusOutline.parent != art)
                {
                    // Reused day cells retain this object after their previous
                    // date art is destroyed. Destroying it here instead creates
                    // a new Unity-null C# object on a later frame, which our
                    // cached reference then mistakes for its old one.
                    focusOutline.SetParent(art, false);
                    CalendarUi.SetControlRimInset(focusOutline, inset);
                }
                // On day cells the rim is moved to the first sibling, so it is drawn beneath the
                // cell's other content.
                if (day && focusOutline.GetSiblingIndex() != 0) focusOutline.SetAsFirstSibling();
                focusOutline.gameObject.SetActive(true);
            }
            else if (focusOutline != null) focusOutline.gameObject.SetActive(false);
        }
        /// <summary>
        /// Returns false for days not bound on this page. Otherwise it builds and shows the tooltip
        /// and returns true.
        /// </summary>
        internal bool Hover(int day)
        {
            if (!days.ContainsKey(day)) return false;
            // Details are a modal appointment view. Do not let a formerly
            // selected calendar day replace its name, status, and paging cue.
            if (details != null && details.gameObject.activeSelf) return true;
            string text = dayTitle.GetLocalizedString(day.ToString());
            // Days 7, 14, 21 and 28 get the boss line. Day 29 does not.
            if (day <= 28 && day % 7 == 0) text += "\n" + boss.GetLocalizedString();
            var visitors = Plugin.Preferences.VisibleVisitors(schedule, day);
            var dayNotices = notices.FindAll(n => n.Day == day);
            // TooltipManager requires its anchor to lie inside a RectTransform.
            // Anchor to the calendar grid, not the current cell, so moving from
            // one visitor to the next does not jump the tooltip around.
            var rect = (RectTransform)grid;
            if (visitors.Count == 0 && dayNotices.Count == 0)
                text += Plugin.Preferences.FiltersAppointments
                    ? "\nNo Appointments Shown" : "\nNo Known Appointments";
            else
            {
                // Keep the tooltip compact; more than this can exceed the
                // calendar's pivot and leave part of the text off-screen.
                int shown = Mathf.Min(visitors.Count, 3);
                for (int n = 0; n < shown; n++)
                {
                    Actors visitor = visitors[n];
                    text += "\n" + Visitors.Title(visitor);
                    text += "  ·  " + schedule.Status(day, visitor,
                        day == schedule.Today && VisitState.IsClaimed(visitor));
                }
                if (visitors.Count > shown)
                {
                    int remaining = visitors.Count - shown;
                    text += "\n+" + remaining + (remaining == 1 ? " more visitor" : " more visitors");
                }
                foreach (var notice in dayNotices) text += "\n" + notice.Title;
                text += "\nSelect day to inspect";
            }
            // The first candidate point is 16 units left of the grid's left edge, at its vertical
            // centre, in world space. If its x is at least 200 times the UI scaling (300 at a
            // scale of 1.5), the tooltip uses the Right preset there. Otherwise it uses the Top
            // preset 16 units below the grid's bottom centre.
            var p = rect.TransformPoint(new Vector3(rect.rect.xMin - 16f, rect.rect.center.y));
            TooltipManager tooltip = Instance;
            tooltip.StopFollowMouse();
            if (p.x >= 200f * SettingsManager.Instance.GetUIScaling())
                tooltip.SetAnchor(AnchorPresets.Right);
            else
            {
                tooltip.SetAnchor(AnchorPresets.Top);
                p = rect.TransformPoint(new Vector3(rect.rect.center.x, rect.rect.yMin - 16f));
            }
            tooltip.Display(text, p, false);
            return true;
        }
        /// <summary>
        /// Rebuilds the visitor and notice lists at click time, and does nothing if both are empty.
        /// It saves whether the final cell was visible, so Back can restore exactly that.
        /// </summary>
        void Inspect(int day)
        {
            choices = Plugin.Preferences.VisibleVisitors(schedule, day);
            inspectedNotices = notices.FindAll(n => n.Day == day);
            if (choices.Count + inspectedNotices.Count == 0) return;
            inspected = day; index = 0;
            // The detail panel is built on first use and then reused for every later inspection.
            if (details == null) CreateDetails();
            lastWasVisible = last.activeSelf;
            grid.gameObject.SetActive(false);
            if (undated != null) undated.gameObject.SetActive(false);
            if (calendarPages != null) calendarPages.SetActive(false);
            last.SetActive(false); details.gameObject.SetActive(true);
            Instance.Hide();
            Display();
            Plugin.Focus(back.gameObject);
        }
        /// <summary>
        /// The panel copies the grid's size, anchors, pivot, position and layout size, and sits
        /// right after the grid in sibling order. This lets it take the grid's place while the grid
        /// is hidden.
        /// </summary>
        void CreateDetails()
        {
            RectTransform cells = (RectTransform)grid;
            details = CalendarUi.Rect(grid.parent, "Appointment", cells.sizeDelta, cells.anchoredPosition);
            details.SetSiblingIndex(grid.GetSiblingIndex() + 1);
            details.anchorMin = cells.anchorMin; details.anchorMax = cells.anchorMax;
            details.pivot = cells.pivot; details.anchoredPosition = cells.anchoredPosition;
            var layout = details.gameObject.AddComponent<LayoutElement>();
            layout.preferredWidth = cells.rect.width; layout.preferredHeight = cells.rect.height;
            CalendarUi.Image(details, CalendarUi.Plum, true);
            CalendarUi.Border(details, "Appointment frame", 1f, 2f);
            heading = Text("Day", 0.88f, 29, 24); heading.color = CalendarUi.Gold;
            artwork = Place("Artwork", new(68, 62), 0, 0.66f);
            CalendarUi.Image(artwork, CalendarUi.Panel, false); CalendarUi.Border(artwork, "Artwork frame", 0, 1f);
            nameLabel = Text("Name", 0.46f, 33, 32); status = Text("Status", 0.32f, 33, 24);
            // Previous and Next sit at x = -125 and 125 with Back centred. Their key hints are
            // built below at the same x positions.
            previous = Control("Previous", -125, 108, false, () => Page(-1));
            back = Control("Back", 0, 94, true, () => Back());
            next = Control("Next", 125, 108, false, () => Page(1));
            (previousGlyph, previousKey) = CreateHint(-125);
            (nextGlyph, nextKey) = CreateHint(125);
        }
        /// <summary>
        /// Anchors the element at the panel's horizontal centre and at a fraction of its height, so
        /// 0.88 is near the top and 0.155 is the footer.
        /// </summary>
        RectTransform Place(string name, Vector2 size, float x, float height)
        {
            RectTransform rect = CalendarUi.Rect(details, name, size);
            rect.anchorMax = rect.anchorMin = new(.5f, height); rect.anchoredPosition = new(x, 0);
            return rect;
        }
        TextMeshProUGUI Text(string name, float height, float lineHeight, int size)
        { return CalendarUi.Label(Place(name, new(408, lineHeight), 0, height), font, size); }
        /// <summary>
        /// Builds a footer button whose CalendarPointer is always actionable, so it can carry the
        /// focus rim. close selects the red palette used for Back.
        /// </summary>
        Button Control(string title, float x, float width, bool close, UnityEngine.Events.UnityAction action)
        {
            RectTransform rect = Place(title, new(width, 32), x, 0.155f);
            var art = CalendarUi.FooterSurface(rect, Color.white, false);
            CalendarUi.ControlRim(rect, "Button frame", Color.black);
            var pointer = rect.gameObject.AddComponent<CalendarPointer>();
            pointer.View = this; pointer.Actionable = true;
            Button button = rect.gameObject.AddComponent<Button>();
            button.targetGraphic = art;
            CalendarUi.Label(CalendarUi.Rect(rect, "Label", new(width - 12, 26)), font, 24).text = title;
            ColorBlock colors = button.colors;
            colors.normalColor = close ? CalendarUi.BackRed : new(0.23f, 0.17f, 0.23f);
            colors.selectedColor = colors.highlightedColor = close
                ? new(0.55f, 0.15f, 0.1f) : new(0.35f, 0.26f, 0.28f);
            colors.pressedColor = CalendarUi.Panel;
            button.colors = colors; button.onClick.AddListener(action);
            return button;
        }
        (Image, TextMeshProUGUI) CreateHint(float x)
        {
            // The hint starts hidden. Display hides the hint groups again whenever a day has only
            // one entry.
            var rect = Place("Paging binding", new(108, 18), x, 0.044f);
            Image glyph = CalendarUi.Image(CalendarUi.Rect(rect, "Glyph", new(30, 18)), Color.white, false);
            glyph.preserveAspect = true;
            TextMeshProUGUI key = CalendarUi.Label(CalendarUi.Rect(rect, "Binding", rect.sizeDelta), font, 17);
            key.color = CalendarUi.Gold; rect.gameObject.SetActive(false);
            return (glyph, key);
        }
        /// <summary>
        /// Runs only while the details are shown and the paging buttons are active, which means the
        /// day has more than one entry. Hints are refreshed even when paging input is ignored.
        /// Pressing left and right together cancels out.
        /// </summary>
        void UpdatePaging(GamepadManager pad)
        {
            if (details == null || !details.gameObject.activeSelf || !previous.gameObject.activeSelf) return;
            InputAction left = CalendarUi.PagingHint(CalendarShortcut.PreviousAction, pad, previousGlyph, previousKey);
            InputAction right = CalendarUi.PagingHint(CalendarShortcut.NextAction, pad, nextGlyph, nextKey);
            if (!OverlayManager.Instance.IsCalendarOpen() || PauseMenuManger.Instance?.InMenu() == true) return;
            bool leftPressed = left?.WasPerformedThisFrame() == true;
            bool rightPressed = right?.WasPerformedThisFrame() == true;
            if (leftPressed != rightPressed) { UseNavigation(); Page(leftPressed ? -1 : 1); }
        }
        /// <summary>
        /// Leaves the range check to Display, which wraps index.
        /// </summary>
        void Page(int step) { index += step; Display(); }
        void Display()
        {
            // Entries are the visitors first, then the notices. Index -1 wraps to total - 1, and
            // total wraps to 0. With 2 visitors and 1 notice, index 2 is notice 0 and the heading
            // shows "3/3".
            int total = choices.Count + inspectedNotices.Count;
            if (index < 0) index = total - 1;
            if (index >= total) index = 0;
            heading.text = dayTitle.GetLocalizedString(inspected.ToString())
                + (total > 1 ? "  ·  " + (index + 1) + "/" + total : "");
            bool visit = index < choices.Count;
            CalendarNotice notice = visit ? null : inspectedNotices[index - choices.Count];
            bool mark = !visit && !notice.IsCommission;
            Sprite art = visit ? Visitors.Portrait(choices[index])
                : mark ? null : commissionIcon;
            // Detail artwork is replaced while the preceding visit leaves the
            // screen; do not let an already-destroyed image absorb the next Set.
            if (portrait != null)
            {
                portrait.gameObject.SetActive(false);
                Destroy(portrait.gameObject);
            }
            portrait = CalendarUi.AppointmentArt(CalendarUi.Rect(artwork, "Appointment icon",
                new(48, 48)), art, mark);
            if (visit)
            {
                Actors visitor = choices[index];
                nameLabel.text = Visitors.Title(visitor);
                bool claimed = inspected == schedule.Today && VisitState.IsClaimed(visitor);
                status.text = schedule.Status(inspected, visitor, claimed);
                status.color = CalendarUi.VisitColor(status.text);
            }
            else
            {
                nameLabel.text = notice.Title;
                status.text = notice.Detail;
                // Only a notice titled exactly "Commission Delivery" gets mint text. Every other
                // notice gets gold.
                status.color = notice.Title == "Commission Delivery"
                    ? CalendarUi.Mint : CalendarUi.Gold;
            }
            bool paged = total > 1;
            previous.gameObject.SetActive(paged); next.gameObject.SetActive(paged);
            if (!paged)
            {
                previousGlyph.transform.parent.gameObject.SetActive(false);
                nextGlyph.transform.parent.gameObject.SetActive(false);
            }
            // Left and right form a ring of Back, Next and Previous. Hidden buttons resolve to the
            // button itself, so with a single entry Back keeps the focus. Up and down never leave
            // the button.
            Link(back, previous, next); Link(previous, next, back); Link(next, back, previous);
        }
        static void Link(Button button, Button left, Button right)
        {
            button.navigation = new()
            {
                mode = Navigation.Mode.Explicit,
                selectOnLeft = left.gameObject.activeSelf ? left : button,
                selectOnRight = right.gameObject.activeSelf ? right : button,
                selectOnUp = button, selectOnDown = button
            };
        }
        /// <summary>
        /// Returns true if it closed the details now, or if it already did so on this frame.
        /// Returns false when no details are open, leaving the caller to handle the input.
        /// </summary>
        internal bool Back()
        {
            if (consumedFrame == Time.frameCount) return true;
            if (details == null || !details.gameObject.activeSelf) return false;
            consumedFrame = Time.frameCount;
            details.gameObject.SetActive(false);
            grid.gameObject.SetActive(true); if (undated != null) undated.gameObject.SetActive(true);
            if (calendarPages != null) calendarPages.SetActive(true);
            last.SetActive(lastWasVisible);
            // Focus and the tooltip return to the day that was inspected.
            Plugin.Focus(days[inspected].gameObject);
            Hover(inspected);
            return true;
        }
    }
}
