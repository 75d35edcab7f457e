/*
 * An object updated through a custom call and sorted into an update category.
 */
namespace com.drarezo.operator112.updates {
	public interface IUpdatable {
		void CustomUpdate();
		UpdateCategory GetUpdateCategory();
	}
}
