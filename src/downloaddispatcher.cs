/*
 * Hands each URL to exactly one caller across threads; the lock keeps MoveNext and Current paired,
 * and null means none remain.
 */
using System;
using System.Collections;

namespace Download {
class DownloadDispatcher {

	private IEnumerator urls;
	
	public DownloadDispatcher(ArrayList urls) {
		this.urls = urls.GetEnumerator();
	}


	// returns next url to fetch
	public String Next() {
		lock(urls) {
			if(urls.MoveNext()) {
				return (String)urls.Current;
			}
			else {
				return null;
			}
		}
	}

}
}
