/*
 * Display backend contract: window size, title, fullscreen, frame rate, and init, display and
 * resize calls.
 */
namespace Talnetec.Video {
	public interface IVideo {
		string Title { get; set; }
		int Width { get; set; }
		int Height { get; set; }
		bool FullScreen { get; set;} 
		float Fps { get; }

		void Display();
		void Init();
		void Resize();
	}
}
