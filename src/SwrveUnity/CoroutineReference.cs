namespace SwrveUnity {
	/// <summary>
	/// Holder for value typed variables that can be accessed by reference by 
	/// reference holder objects
	/// </summary>
	public class CoroutineReference<T> {
		/// <summary>
		/// Iterators cannot take ref parameters, so this object carries a value out instead.
		/// </summary>
		T val;
		
		public CoroutineReference() {
		}
		
		public CoroutineReference(T val) {
			this.val = val;
		}
		
		public T Value() {
			return val;
		}
		
		public void Value(T val) {
			this.val = val;
		}
	}
}
