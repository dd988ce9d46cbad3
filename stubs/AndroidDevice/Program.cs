// Stand-in for the Android device (host): boots the app, launches its MainLauncher activity and carries out a person's commands read from standard input.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Host;
using Rg.Plugins.Popup.Services;
using Xamarin.Auth;
using Xamarin.Auth.Presenters;
using Xamarin.Forms;

namespace AndroidDevice
{
	public static class Program
	{
		// Another app installed on the device: it calls the app's intent activities.
		const string CallerPackage = "com.example.caller";
		public static readonly Android.Bluetooth.BluetoothDevice[] Receivers =
		{
			new Android.Bluetooth.BluetoothDevice("R45 5823", "00:0E:A5:58:23:01"), new Android.Bluetooth.BluetoothDevice("SP85 1042", "00:0E:A5:10:42:02"),
			// A Catalyst DA2 (an R-series receiver that says it is a Catalyst).
			new Android.Bluetooth.BluetoothDevice("DA2 6042", "00:0E:A5:60:42:03"),
		};
		static int toastsShown, crashesShown;
		// The e-mails the app handed to the device's mail app, not yet shown.
		static readonly System.Collections.Concurrent.ConcurrentQueue<Plugin.Messaging.IEmailMessage> mails = new System.Collections.Concurrent.ConcurrentQueue<Plugin.Messaging.IEmailMessage>();
		static readonly Dictionary<int, string> notificationsShown = new Dictionary<int, string>();
		static readonly List<Activity> callers = new List<Activity>();
		// The sign-in screen the app's login opened (Xamarin.Auth shows a browser page there), and the user name typed into it.
		static Authenticator signIn;
		static string signInName = "";

		// What the person asked for is not on the screen.
		class Miss : Exception
		{
			public Miss(string message) : base(message)
			{
			}
		}

		// A row of a list view and a tab of a tabbed page, as the screen shows them.
		record Row(ListView List, int Index, Cell Cell, string Text);
		record Tab(TabbedPage Pages, Page Page);

		// What the device prints for the person.
		static TextWriter output = Console.Out;

		// The servers' ports may be given (0 takes free ones): dotnet run --project stubs/AndroidDevice [-- HTTPPORT NTRIPPORT]
		static void Main(string[] args)
		{
			using var servers = Start(args.Length > 0 ? int.Parse(args[0]) : Servers.Server.HttpPort, args.Length > 1 ? int.Parse(args[1]) : Servers.Server.CasterPort);
			string line;
			while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
				Console.Write(Run(line));
			Environment.Exit(0);
		}

		/// <summary>
		/// Starts the servers, points the app at them, boots the app's process and launches its MainLauncher activity.
		/// </summary>
		public static Servers.Server Start(int httpPort, int casterPort)
		{
			lock (Phone.Sync)
			{
				Phone.Packages.Installed[CallerPackage] = new PackageInfo { PackageName = CallerPackage, VersionName = "1.0", LongVersionCode = 1 };
				// The receivers paired with the device, switched on and in reach: an R-series, an SP-series and a Catalyst DA2 one.
				Phone.Bluetooth.Devices.AddRange(Receivers);
			}
			var servers = Servers.Server.Start(httpPort, casterPort);
			Environment.SetEnvironmentVariable("TMM_SERVER_URL", servers.Url);
			Plugin.Messaging.EmailTask.MailApp = mails.Enqueue;
			OAuthLoginPresenter.SignIn = authenticator =>
			{
				signInName = "";
				signIn = authenticator;
			};
			Console.Write(Capture(() =>
			{
				Phone.Boot(new TMM.TMMApp());
				var launcher = typeof(TMM.TMMApp).Assembly.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
				Phone.Launch(new Intent(Phone.Application, launcher), null);
			}));
			return servers;
		}

		/// <summary>
		/// Carries out one command line of the person's and returns what the device prints for it.
		/// </summary>
		public static string Run(string line)
		{
			line = line.Trim();
			if (line.Length == 0)
				return "";
			var name = line.Split(' ')[0];
			return "> " + line + Environment.NewLine + Capture(() => Command(name, line.Substring(name.Length).Trim()));
		}

		static string Capture(Action action)
		{
			var text = new StringWriter();
			output = text;
			Do(action);
			output = Console.Out;
			return text.ToString();
		}

		static void Do(Action action)
		{
			try
			{
				action();
			}
			catch (Miss e)
			{
				output.WriteLine("? " + e.Message);
			}
			catch (Exception e)
			{
				output.WriteLine("crash: " + Crash(e is TargetInvocationException ? e.InnerException : e));
			}
			if (!Task.Run(Phone.WaitIdle).Wait(TimeSpan.FromSeconds(30)))
				output.WriteLine("! the app is not responding");
			Report();
		}

		static void Command(string name, string rest)
		{
			var words = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			switch (name)
			{
				case "screen": output.Write(Phone.Send(Screen)); break;
				case "tap": Tap(rest); break;
				case "type" when signIn != null && words.Length > 1 && Same(words[0], "user"): signInName = string.Join(" ", words.Skip(1)); break;
				case "type": Phone.Send(() => Type(words)); break;
				case "toggle": Phone.Send(() => Toggle(rest)); break;
				case "pick": Phone.Send(() => Pick(words)); break;
				case "menu": Phone.Send(Menu); break;
				case "back": Back(); break;
				case "allow": case "deny": Answer(name == "allow"); break;
				case "intent": Launch(rest); break;
				case "bind": CallService(words); break;
				case "location": Locations(); break;
				case "network" when rest == "on" || rest == "off": Phone.NetworkConnected = rest == "on"; break;
				case "antenna" when rest == "in": Phone.Antenna.PlugIn(); break;
				case "antenna" when rest == "out": Phone.Antenna.PullOut(); break;
				case "wait" when double.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds): Thread.Sleep(TimeSpan.FromSeconds(seconds)); break;
				default: throw new Miss("commands: screen, tap TEXT, type FIELD TEXT (type user NAME on the sign-in page), toggle TEXT, pick PICKER ITEM, menu, back, allow, deny, intent ACTION key=value ..., bind SERVICE METHOD argument ..., location, network on|off, antenna in|out, wait SECONDS, quit");
			}
		}

		// What happened since the last command: toasts, e-mails, notifications, crashes and the results handed back to the calling app.
		static void Report()
		{
			string[] toasts;
			Exception[] crashes;
			lock (Phone.Sync)
			{
				toasts = Phone.Toasts.Skip(toastsShown).ToArray();
				crashes = Phone.Crashes.Skip(crashesShown).ToArray();
			}
			toastsShown += toasts.Length;
			crashesShown += crashes.Length;
			foreach (var toast in toasts)
				output.WriteLine("toast: " + toast);
			while (mails.TryDequeue(out var mail))
				output.WriteLine($"mail: to {string.Join(", ", mail.Recipients)} | {mail.Subject} | {mail.Message?.Replace("\n", " / ")}"
					+ string.Concat(mail.Attachments.Select(a => $" | attachment {a.Item1} ({a.Item2})")));
			var shown = Phone.Notifications.Shown;
			foreach (var (id, n) in shown)
			{
				var text = string.Join(" | ", new[] { n.Title, n.Text }.Concat(n.Lines).Where(s => !string.IsNullOrEmpty(s))) + string.Concat(n.Actions.Select(a => " [" + a.Title + "]"));
				if (!notificationsShown.TryGetValue(id, out var old) || old != text)
					output.WriteLine("notification: " + text);
				notificationsShown[id] = text;
			}
			foreach (var id in notificationsShown.Keys.Except(shown.Keys).ToList())
				notificationsShown.Remove(id);
			foreach (var crash in crashes)
				output.WriteLine("crash: " + Crash(crash));
			foreach (var activity in callers.Where(a => a.Finished.IsCompleted).ToList())
			{
				callers.Remove(activity);
				var extras = activity.ResultData?.Extras;
				output.WriteLine("result: " + activity.ResultCode + string.Concat(extras?.KeySet().Select(k => $" {k}={extras.Get(k)}") ?? new string[0]));
			}
		}

		static string Crash(Exception e) => e.GetType().FullName + ": " + e.Message + " (" + e.StackTrace?.Split('\n')[0].Trim() + ")";

		static bool Same(string a, string b) => a != null && string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);

		// The Forms page of the app on screen, and the layer the person touches: the top popup, else the page.
		static Page Page()
		{
			var page = Xamarin.Forms.Application.Current?.MainPage;
			return page?.Navigation.ModalStack.LastOrDefault() ?? page;
		}

		static Element Layer() => (Element)PopupNavigation.Instance.PopupStack.LastOrDefault() ?? Page();

		static string Title(Page page)
		{
			while (true)
			{
				switch (page)
				{
					case NavigationPage n: page = n.CurrentPage; break;
					case FlyoutPage m: page = m.IsPresented ? m.Flyout : m.Detail; break;
					case TabbedPage t when string.IsNullOrEmpty(t.Title) && t.CurrentPage != null: page = t.CurrentPage; break;
					default: return page?.Title;
				}
			}
		}

		// The visible elements of a page or view in reading order: through navigation, the menu or its detail, tabs, layouts and list rows.
		static List<object> Items(Element root)
		{
			var items = new List<object>();
			void Walk(Element e)
			{
				if (e == null || e is VisualElement v && !v.IsVisible)
					return;
				switch (e)
				{
					case NavigationPage n: Walk(n.CurrentPage); return;
					case FlyoutPage m: Walk(m.IsPresented ? m.Flyout : m.Detail); return;
					case TabbedPage t:
						items.AddRange(t.Children.Select(p => new Tab(t, p)));
						Walk(t.CurrentPage);
						return;
					case ListView l:
						var cells = ((ITemplatedItemsView<Cell>)l).TemplatedItems;
						for (int i = 0; i < cells.Count; i++)
							items.Add(new Row(l, i, cells[i], CellText(cells[i])));
						return;
				}
				items.Add(e);
				foreach (var child in ((IElementController)e).LogicalChildren)
					Walk(child);
			}
			Walk(root);
			return items;
		}

		static string CellText(Cell cell) =>
			cell is ViewCell v ? string.Join(" | ", Items(v.View).Select(Value).Where(s => !string.IsNullOrWhiteSpace(s))) : "";

		static string Text(View view) => view switch
		{
			Label l => l.Text ?? l.FormattedText?.ToString(),
			Image i => (i.Source as FileImageSource)?.File,
			_ => null,
		};

		static string Hint(Entry e) => e.Placeholder ?? (e as TMM.EditField)?.Title;

		// What an element shows, without its kind.
		static string Value(object item) => item switch
		{
			Label l => Text(l),
			Button b => b.Text,
			Entry e => e.IsPassword ? new string('*', e.Text?.Length ?? 0) : e.Text,
			Switch s => s.IsToggled ? "on" : "off",
			Picker p => p.SelectedIndex >= 0 && p.SelectedIndex < p.Items.Count ? p.Items[p.SelectedIndex] : null,
			_ => null,
		};

		static string Line(object item, List<object> items)
		{
			switch (item)
			{
				case Tab t: return "tab: " + t.Page.Title + (t.Pages.CurrentPage == t.Page ? " (open)" : "");
				case Row r: return "row: " + r.Text;
				case Button b: return "button: " + b.Text + (b.IsEnabled ? "" : " (disabled)");
				case Label l when !string.IsNullOrWhiteSpace(Text(l)): return (Tapper(l).Tap != null ? "link: " : "label: ") + Text(l);
				case Image i when Taps(i) != null: return "icon: " + Text(i);
				case Entry e: return Named("entry", Hint(e)) + $": \"{Value(e)}\"" + (e.IsReadOnly || !e.IsEnabled ? " (read-only)" : "");
				case Editor e: return Named("editor", e.Placeholder) + $": \"{e.Text}\"" + (e.IsReadOnly || !e.IsEnabled ? " (read-only)" : "");
				case Switch s: return Named("switch", Near(s, items)) + ": " + Value(s) + (s.IsEnabled ? "" : " (disabled)");
				case Picker p: return Named("picker", p.Title ?? Near(p, items)) + $": {Value(p) ?? "-"} (of {string.Join(", ", p.Items)})";
				case ActivityIndicator a when a.IsRunning: return "busy...";
				case ProgressBar p: return $"progress: {p.Progress:P0}";
				case WebView w: return "web: " + Web(w.Source);
				default: return null;
			}
		}

		static string Named(string kind, string name) => string.IsNullOrWhiteSpace(name) ? kind : kind + " " + name;

		static string Web(WebViewSource source)
		{
			if (source is UrlWebViewSource url)
				return url.Url;
			var html = Regex.Replace((source as HtmlWebViewSource)?.Html ?? "", "<(script|style)[^>]*>.*?</\\1>|<[^>]+>", " ", RegexOptions.Singleline | RegexOptions.IgnoreCase);
			var text = Regex.Replace(WebUtility.HtmlDecode(html), "\\s+", " ").Trim();
			return text.Length > 300 ? text.Substring(0, 300) + "..." : text;
		}

		static void Print(StringBuilder sb, Element root, string indent)
		{
			var items = Items(root);
			foreach (var line in items.Select(i => Line(i, items)).Where(l => l != null))
				sb.AppendLine(indent + Regex.Replace(line.Trim(), "\\s*\\n\\s*", " / "));
		}

		static string Screen()
		{
			var sb = new StringBuilder();
			if (Phone.Top == null)
				sb.AppendLine("(home screen: the app is closed)");
			else
			{
				var page = Page();
				sb.AppendLine(("# " + Title(page)).TrimEnd());
				Print(sb, page, "");
				foreach (var popup in PopupNavigation.Instance.PopupStack)
				{
					sb.AppendLine("popup:");
					Print(sb, popup, "  ");
				}
			}
			foreach (var dialog in Phone.Dialogs)
			{
				var alert = dialog as AlertDialog;
				var buttons = new[] { alert?.PositiveButton, alert?.NegativeButton }.Where(s => s != null).Select(s => " [" + s + "]");
				sb.AppendLine("dialog: " + string.Join(": ", new[] { alert?.Title, alert?.Message }.Where(s => !string.IsNullOrEmpty(s)))
					+ string.Concat(alert?.Items.Select(s => " (" + s + ")") ?? new string[0]) + string.Concat(buttons));
			}
			if (signIn != null)
				sb.AppendLine($"sign-in: entry user: \"{signInName}\" [Sign in] (back)");
			foreach (var prompt in Phone.Prompts)
				sb.AppendLine("prompt: " + prompt.Text + " [allow] [deny]");
			foreach (var outside in Phone.OutsideActivities)
				sb.AppendLine($"other app: {outside.Intent.Action} {outside.Intent.Data} [allow] [deny] (back)");
			return sb.ToString();
		}

		// The element that takes a tap on a view: the view or an ancestor with a tap gesture, or a view laid over it in a grid.
		static (View Target, TapGestureRecognizer Tap) Tapper(View view)
		{
			for (Element e = view; e is View v; e = e.Parent)
			{
				if (Taps(v) is TapGestureRecognizer tap)
					return (v, tap);
				if (v.Parent is Grid grid)
				{
					var children = grid.Children.ToList();
					foreach (var over in children.Skip(children.IndexOf(v) + 1))
						if (over.IsVisible && Covers(Grid.GetRow(over), Grid.GetRowSpan(over), Grid.GetRow(v))
							&& Covers(Grid.GetColumn(over), Grid.GetColumnSpan(over), Grid.GetColumn(v)) && Taps(over) is TapGestureRecognizer overTap)
							return (over, overTap);
				}
			}
			return (null, null);
		}

		static TapGestureRecognizer Taps(View view) => view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault(t => t.NumberOfTapsRequired == 1);

		static bool Covers(int start, int span, int at) => at >= start && at < start + span;

		static void Tap(string text)
		{
			if (signIn != null && Same(text, "Sign in"))
			{
				SignIn();
				return;
			}
			if (Phone.Dialogs.LastOrDefault() is Dialog dialog)
			{
				var alert = dialog as AlertDialog;
				var choice = alert == null ? null : new[] { alert.PositiveButton, alert.NegativeButton }.Concat(alert.Items).FirstOrDefault(s => Same(s, text));
				if (choice == null)
					throw new Miss($"no '{text}' in the dialog");
				alert.Click(choice);
				return;
			}
			if (Phone.Prompts.Length > 0 || Phone.OutsideActivities.Length > 0)
				throw new Miss("a prompt or another app is in front: allow, deny or back");
			Phone.Send(() => TapPage(text));
		}

		static void TapPage(string text)
		{
			foreach (var item in Items(Layer()))
			{
				switch (item)
				{
					case Button b when Same(b.Text, text):
						if (!b.IsEnabled)
							throw new Miss($"'{text}' is disabled");
						((IButtonController)b).SendClicked();
						return;
					case Tab t when Same(t.Page.Title, text):
						t.Pages.CurrentPage = t.Page;
						return;
					case Row r when Same(r.Text, text) || r.Text.Split(" | ").Any(s => Same(s, text)):
						r.List.NotifyRowTapped(r.Index, r.Cell);
						return;
					case View v when Same(Text(v), text) && (!(v is Image) || Taps(v) != null) && Tapper(v) is (View target, TapGestureRecognizer tap):
						typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(tap, new object[] { target });
						return;
				}
			}
			// Else an action of a notification in the shade.
			if (Phone.Notifications.Shown.Values.SelectMany(n => n.Actions).FirstOrDefault(a => Same(a.Title, text)).Intent is PendingIntent action)
			{
				action.Send();
				return;
			}
			throw new Miss($"nothing to tap called '{text}'");
		}

		static string LabelBefore(View view, List<object> items) =>
			items.Take(items.IndexOf(view)).OfType<Label>().Select(Text).LastOrDefault(s => !string.IsNullOrWhiteSpace(s));

		// The label next to a view in its layout (in a grid, on its row), else the label before it.
		static string Near(View view, List<object> items)
		{
			if (view.Parent is Layout<View> parent)
			{
				var labels = parent.Children.OfType<Label>().Where(l => l.IsVisible && !string.IsNullOrWhiteSpace(Text(l)) && (!(parent is Grid) || Grid.GetRow(l) == Grid.GetRow(view))).ToList();
				var index = parent.Children.IndexOf(view);
				var label = labels.LastOrDefault(l => parent.Children.IndexOf(l) < index) ?? labels.FirstOrDefault();
				if (label != null)
					return Text(label);
			}
			return LabelBefore(view, items);
		}

		// The longest leading words that name a field; the rest is the value.
		static void Named<T>(string[] words, int least, Func<T, string, bool> names, Action<T, string> act) where T : class
		{
			var items = Items(Layer());
			for (int n = words.Length - least; n >= 1; n--)
			{
				var name = string.Join(" ", words.Take(n));
				if (items.OfType<T>().FirstOrDefault(i => names(i, name) || i is View v && Same(Near(v, items), name)) is T found)
				{
					act(found, string.Join(" ", words.Skip(n)));
					return;
				}
			}
			throw new Miss($"no {typeof(T).Name.ToLowerInvariant()} called '{string.Join(" ", words)}'");
		}

		// Typing: the field gets the focus, the text, then loses the focus.
		static void Type(string[] words) => Named<Entry>(words, 0, (e, name) => Same(Hint(e), name), (e, text) =>
		{
			if (e.IsReadOnly || !e.IsEnabled)
				throw new Miss("the field is read-only");
			var controller = (IElementController)e;
			controller.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
			controller.SetValueFromRenderer(Entry.TextProperty, text);
			controller.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
		});

		static void Toggle(string text)
		{
			var items = Items(Layer());
			var toggle = items.OfType<Switch>().FirstOrDefault(s => Same(Near(s, items), text)) ?? throw new Miss($"no switch by '{text}'");
			if (!toggle.IsEnabled)
				throw new Miss($"the switch '{text}' is disabled");
			((IElementController)toggle).SetValueFromRenderer(Switch.IsToggledProperty, !toggle.IsToggled);
		}

		static void Pick(string[] words) => Named<Picker>(words, 1, (p, name) => Same(p.Title, name), (p, choice) =>
		{
			var index = p.Items.ToList().FindIndex(s => Same(s, choice));
			if (index < 0)
				throw new Miss($"no '{choice}' in the picker; it has {string.Join(", ", p.Items)}");
			((IElementController)p).SetValueFromRenderer(Picker.SelectedIndexProperty, index);
		});

		// The last location the app published on each test provider and, in mock mode, through the fused client, with its extras.
		static void Locations()
		{
			var published = Phone.Location.TestProviders.Where(p => p.Value.Location != null).Select(p => (p.Key, p.Value.Location)).ToList();
			if (Phone.Location.FusedMockMode && Phone.Location.FusedMockLocation != null)
				published.Add(("fused", Phone.Location.FusedMockLocation));
			if (published.Count == 0)
				output.WriteLine("location: none published");
			foreach (var (provider, l) in published)
				output.WriteLine(FormattableString.Invariant($"location {provider}: {l.Latitude:F7}, {l.Longitude:F7}, {l.Altitude:F3} m, accuracy {l.Accuracy:F3} m")
					+ string.Concat(l.Extras?.KeySet().Select(k => $" {k}={(l.Extras.Get(k) is Array a ? string.Join(",", a.Cast<object>()) : l.Extras.Get(k))}") ?? new string[0]));
		}

		static void Menu()
		{
			for (var page = Page(); page != null; page = (page as NavigationPage)?.CurrentPage)
			{
				if (page is FlyoutPage menu)
				{
					menu.IsPresented = true;
					return;
				}
			}
			throw new Miss("this page has no menu");
		}

		// Back closes what is in front: a dialog, a permission prompt, another app, the open menu; else it goes to the app's activity.
		static void Back()
		{
			if (signIn != null)
				Phone.Send(() => TakeSignIn().OnCancelled());
			else if (Phone.Dialogs.LastOrDefault() is Dialog dialog)
				dialog.Cancel();
			else if (Phone.Prompts.LastOrDefault() is Prompt prompt)
				prompt.Answer(false);
			else if (Phone.OutsideActivities.LastOrDefault() is OutsideActivity outside)
				outside.Answer(Result.Canceled, null);
			else if (!Phone.Send(CloseMenu))
				Phone.Back();
		}

		static bool CloseMenu()
		{
			if (!(Page() is FlyoutPage { IsPresented: true } menu))
				return false;
			menu.IsPresented = false;
			return true;
		}

		static Authenticator TakeSignIn()
		{
			var taken = signIn;
			signIn = null;
			return taken;
		}

		// The sign-in page asks the identity server for the typed user's tokens and hands them to the app's login.
		static void SignIn()
		{
			var authenticator = TakeSignIn();
			using var http = new System.Net.Http.HttpClient();
			var form = new System.Net.Http.FormUrlEncodedContent(new Dictionary<string, string> { ["grant_type"] = "authorization_code", ["code"] = signInName });
			var response = http.PostAsync(Environment.GetEnvironmentVariable("TMM_SERVER_URL") + "/token", form).Result;
			if (!response.IsSuccessStatusCode)
			{
				Phone.Send(() =>
				{
					authenticator.OnError("Sign-in failed: " + (int)response.StatusCode);
					authenticator.OnCancelled();
				});
				return;
			}
			var tokens = Newtonsoft.Json.Linq.JObject.Parse(response.Content.ReadAsStringAsync().Result).Properties().ToDictionary(p => p.Name, p => p.Value.ToString());
			Phone.Send(() => authenticator.OnSucceeded(new Xamarin.Auth.Account(tokens)));
		}

		// The oldest permission prompt, else the oldest other app (a system screen such as "turn Bluetooth on"), is answered.
		static void Answer(bool allow)
		{
			if (Phone.Prompts.FirstOrDefault() is Prompt prompt)
				prompt.Answer(allow);
			else if (Phone.OutsideActivities.FirstOrDefault() is OutsideActivity outside)
				outside.Answer(allow ? Result.Ok : Result.Canceled, null);
			else
				throw new Miss("nothing asks for an answer");
		}

		// Another app starts one of the app's activities for a result; extras are true/false, whole numbers, numbers with a point, or text ("..." keeps it text).
		static void Launch(string rest)
		{
			var action = rest.Split(' ')[0];
			if (action.Length == 0)
				throw new Miss("intent ACTION key=value ...");
			var intent = new Intent(action);
			foreach (Match m in Regex.Matches(rest.Substring(action.Length), "(\\S+)=(\"([^\"]*)\"|\\S*)"))
			{
				string key = m.Groups[1].Value, value = m.Groups[2].Value;
				if (m.Groups[3].Success)
					intent.PutExtra(key, m.Groups[3].Value);
				else if (bool.TryParse(value, out var b))
					intent.PutExtra(key, b);
				else if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i))
					intent.PutExtra(key, i);
				else if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var d))
					intent.PutExtra(key, d);
				else
					intent.PutExtra(key, value);
			}
			try
			{
				callers.Add(Phone.Launch(intent, CallerPackage));
			}
			catch (ActivityNotFoundException e)
			{
				throw new Miss(e.Message);
			}
		}

		// Another app binds one of the app's exported services, calls a method of its binder with the given arguments and gets the answer.
		static void CallService(string[] words)
		{
			if (words.Length < 2)
				throw new Miss("bind SERVICE METHOD argument ...");
			var connection = new ServiceConnection();
			if (!Phone.Application.BindService(new Intent().SetClassName(Phone.PackageName, words[0]), connection, Bind.Important))
				throw new Miss("no service " + words[0]);
			try
			{
				if (!connection.Binder.Task.Wait(TimeSpan.FromSeconds(10)))
					throw new Miss("the service is not running");
				var binder = connection.Binder.Task.Result;
				var method = binder.GetType().GetMethod(words[1]) ?? throw new Miss("the service has no method " + words[1]);
				var parameters = method.GetParameters();
				if (parameters.Length != words.Length - 2)
					throw new Miss($"{words[1]} takes {string.Join(", ", parameters.Select(p => p.Name))}");
				var answer = method.Invoke(binder, parameters.Select((p, i) => Convert.ChangeType(words[i + 2], p.ParameterType, CultureInfo.InvariantCulture)).ToArray());
				output.WriteLine("answer: " + (answer is byte[] bytes ? Convert.ToHexString(bytes)
					: answer == null || answer is string || answer.GetType().IsPrimitive ? answer ?? "null" : Newtonsoft.Json.JsonConvert.SerializeObject(answer)));
			}
			finally
			{
				Phone.Application.UnbindService(connection);
			}
		}

		class ServiceConnection : IServiceConnection
		{
			public readonly TaskCompletionSource<Android.OS.IBinder> Binder = new TaskCompletionSource<Android.OS.IBinder>();

			public void OnServiceConnected(ComponentName name, Android.OS.IBinder service) => Binder.TrySetResult(service);

			public void OnServiceDisconnected(ComponentName name)
			{
			}
		}
	}
}
