namespace Nordalix.TemplateManager.Addin
{
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using System.Windows.Media.Animation;

	/// <summary>
	/// Representation of a menu that can be used to move to certain
	/// array of pages in a DockPanel (imagine each row in a dock panel as a page)
	/// </summary>
	public partial class TemplateTreeMenuControl : UserControl
	{
		/// <summary>
		/// Each storyboard is built once in Window_Loaded and replayed on every hover, so the
		/// handlers never allocate.
		/// </summary>
		private Storyboard fadeInType;
		private Storyboard fadeOutType;
		private Storyboard fadeInTree;
		private Storyboard fadeOutTree;

		/// <summary>
		/// Initializes a new instance of the TemplateTreeMenuControl class
		/// </summary>
		public TemplateTreeMenuControl()
		{
			this.InitializeComponent();

			this.fadeInType = new Storyboard();
			this.fadeOutType = new Storyboard();
			this.fadeInTree = new Storyboard();
			this.fadeOutTree = new Storyboard();
		}

		/// <summary>
		/// Sets up the fade animations and the initial button states
		/// </summary>
		/// <param name="sender">The event sender</param>
		/// <param name="e">The event args</param>
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// Fade-ins run 500 ms from 0.2 to 1; fade-outs run 250 ms back to 0.2, so leaving dims
			// twice as fast as entering brightens.
			var daFadeInType = new DoubleAnimation();
			daFadeInType.From = 0.2;
			daFadeInType.To = 1;
			daFadeInType.Duration = new Duration(TimeSpan.FromMilliseconds(500));
			this.fadeInType.Children.Add(daFadeInType);

			// Targets are set by name and the storyboards are begun with this control as scope, so
			// the names must stay declared in the XAML.
			Storyboard.SetTargetName(daFadeInType, this.typeButton.Name);
			Storyboard.SetTargetProperty(daFadeInType, new PropertyPath(OpacityProperty));

			var daFadeInTree = new DoubleAnimation();
			daFadeInTree.From = 0.2;
			daFadeInTree.To = 1;
			daFadeInTree.Duration = new Duration(TimeSpan.FromMilliseconds(500));
			this.fadeInTree.Children.Add(daFadeInTree);

			Storyboard.SetTargetName(daFadeInTree, this.treeButton.Name);
			Storyboard.SetTargetProperty(daFadeInTree, new PropertyPath(OpacityProperty));

			var daFadeOutType = new DoubleAnimation();
			daFadeOutType.From = 1;
			daFadeOutType.To = 0.2;
			daFadeOutType.Duration = new Duration(TimeSpan.FromMilliseconds(250));
			this.fadeOutType.Children.Add(daFadeOutType);

			Storyboard.SetTargetName(daFadeOutType, this.typeButton.Name);
			Storyboard.SetTargetProperty(daFadeOutType, new PropertyPath(OpacityProperty));

			var daFadeOutTree = new DoubleAnimation();
			daFadeOutTree.From = 1;
			daFadeOutTree.To = 0.2;
			daFadeOutTree.Duration = new Duration(TimeSpan.FromMilliseconds(250));
			this.fadeOutTree.Children.Add(daFadeOutTree);

			Storyboard.SetTargetName(daFadeOutTree, this.treeButton.Name);
			Storyboard.SetTargetProperty(daFadeOutTree, new PropertyPath(OpacityProperty));

			// set the buttons
			this.treeButton.Opacity = 1;
			// The tree button starts selected, so only the type button gets hover handlers; the
			// selected button never fades.
			this.typeButton.Opacity = 0.2;
			this.typeButton.MouseEnter += this.typeButton_MouseEnter;
			this.typeButton.MouseLeave += this.typeButton_MouseLeave;
		}

		/// <summary>
		/// Called when a button is clicked
		/// </summary>
		/// <param name="sender">The event sender</param>
		/// <param name="e">The event args</param>
		private void typeButton_Click(object sender, RoutedEventArgs e)
		{
			// set styles for both buttons
			this.typeButton.Opacity = 1;
			// Switching selection moves the hover handlers to the other button. They are
			// unsubscribed first so that a repeated click does not stack them and start the
			// storyboard more than once per hover.
			this.treeButton.MouseEnter -= this.treeButton_MouseEnter;
			this.treeButton.MouseLeave -= this.treeButton_MouseLeave;
			this.treeButton.MouseEnter += this.treeButton_MouseEnter;
			this.treeButton.MouseLeave += this.treeButton_MouseLeave;

			this.typeButton.MouseEnter -= this.typeButton_MouseEnter;
			this.typeButton.MouseLeave -= this.typeButton_MouseLeave;

			// A finished hover fade holds its value over the local opacity, so it is removed first.
			this.treeButton.BeginAnimation(OpacityProperty, null);
			this.treeButton.Opacity = 0.2;
		}

		/// <summary>
		/// Called when a button is clicked
		/// </summary>
		/// <param name="sender">The event sender</param>
		/// <param name="e">The event args</param>
		private void treeButton_Click(object sender, RoutedEventArgs e)
		{
			// set styles for both buttons
			this.treeButton.Opacity = 1;
			// Mirror of typeButton_Click; both methods must stay symmetrical or one button keeps
			// fading after it is selected.
			this.typeButton.MouseEnter -= this.typeButton_MouseEnter;
			this.typeButton.MouseLeave -= this.typeButton_MouseLeave;
			this.typeButton.MouseEnter += this.typeButton_MouseEnter;
			this.typeButton.MouseLeave += this.typeButton_MouseLeave;

			this.treeButton.MouseEnter -= this.treeButton_MouseEnter;
			this.treeButton.MouseLeave -= this.treeButton_MouseLeave;

			this.typeButton.BeginAnimation(OpacityProperty, null);
			this.typeButton.Opacity = 0.2;
		}

		/// <summary>
		/// Called when mouse enters the type button
		/// </summary>
		/// <param name="sender">The event sender</param>
		/// <param name="e">The event args</param>
		private void typeButton_MouseEnter(object sender, MouseEventArgs e)
		{
			// Begin with this as the name scope; without it the target name set in Window_Loaded
			// cannot be resolved.
			this.fadeInType.Begin(this);
		}

		/// <summary>
		/// Called when mouse leaves the type button
		/// </summary>
		/// <param name="sender">The event sender</param>
		/// <param name="e">The event args</param>
		private void typeButton_MouseLeave(object sender, MouseEventArgs e)
		{
			this.fadeOutType.Begin(this);
		}

		/// <summary>
		/// Called when mouse enters the tree button
		/// </summary>
		/// <param name="sender">The event sender</param>
		/// <param name="e">The event args</param>
		private void treeButton_MouseEnter(object sender, MouseEventArgs e)
		{
			this.fadeInTree.Begin(this);
		}

		/// <summary>
		/// Called when mouse leave the tree button
		/// </summary>
		/// <param name="sender">The event sender</param>
		/// <param name="e">The event args</param>
		private void treeButton_MouseLeave(object sender, MouseEventArgs e)
		{
			this.fadeOutTree.Begin(this);
		}
	}
}
